/*
 * Reads and writes the geometry part of a luminaire structure: geometry nodes, their combination
 * and optional groupings, and the rows that hang off them (geometry data, per-axis modifiers,
 * height records, maintenance factors, files). Saving works top-down: a combi saves its optional
 * groups, nested combis and geometries recursively, and each of these creates or reuses a node and
 * then links the child ids to it through StructureRepository. An ID of -1 on an object selects the
 * insert branch, and the new id is written back into that object. Loading mirrors this by
 * resolving sub-nodes by type, and it marks lamps, filters and modules LinkOnly so that a later
 * save links them by id instead of rewriting them. State is shared through RepositoryStorage: an
 * object cache with counters, the GetOnlyLdcInfos switch, and TempIdTable, which collects
 * luminaire cases so their links can be resolved later.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Dial.Data.OleDatabases;
using Structure.Repositories;
using StructureEnums;

namespace Structure.Repositories
{
    /// <summary>
    /// Bedarfsorientierte Klasse
    /// Stellt Funktionen zum Speichern, Holen, Löschen und Ändern von Objekten aus
    /// der Luminairedatenbank bereit, wenn diese in Zusammenhang stehen mit der
    /// Lichtberechnungsgeometrie des Lumieraires, wie Funktionen der Form get---Geometry---
    /// </summary>
    internal class GeometryRepository : DataRepository
    {

        /// <summary>
        /// All SQL execution goes through the base class's ExecuteDBQuery and ExecuteDBNonQuery,
        /// which receive the DBI handed in here. Other repositories are not stored as fields; each
        /// method resolves them from the Locator when it is called.
        /// </summary>
        public GeometryRepository(DBI.DBI dbi) : base(dbi) { }

        /// <summary>
        /// Speichert eine Geometry Komponente in die Datenbank.
        /// </summary>
        /// <param name="geo">Geometry Komponente zum Speichern</param>
        /// <returns>Id der Geometry Komponente in der DB</returns>
        public int SaveGeometry(Geometry geo, bool transaction)
        {
            // These four repositories are resolved on every call. Node creation, links and
            // information lists go through StructureRepository, files through FileRepository,
            // photometry rows through PhotometryRepository, and RepositoryStorage holds the shared
            // TempIdTable.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();
            PhotometryRepository photometryRepository = Locator.Resolve<PhotometryRepository>();
            RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();

            // NodeSubType must be set before saving, because the create branch passes it to
            // CreateNewNode as the node's subtype. A value of -1 marks it unset and stops the save
            // before anything is written.
            int geoSubTypeId = geo.NodeSubType;

            if (geoSubTypeId == -1)
            {
                throw new Exception("NodeSubType unknown");
            }

            // ID == -1 means the geometry has no node yet. Any other value is taken as an existing
            // node id, and the update branch rewrites that node's links in place.
            if (geo.ID == -1)  // create new
            {
                // The new node is created first because its id is the parent side of every link
                // made below. The value it returns becomes the method's result.
                int geoNodeId = structureRepository.CreateNewNode((int)NodeTypes.Geometry, geoSubTypeId, string.Empty, transaction);

                // Geometry Data anlegen und Link erstellen
                if (geo.GeoData != null)
                {
                    // Forcing the GeometryData ID to -1 makes SaveGeometryData take its insert
                    // branch. A new Geometry row is therefore written for this node even when the
                    // object was loaded from an existing row, so two nodes never share one
                    // geometry data row through this path.
                    geo.GeoData.ID = -1;
                    int geoDataID = this.SaveGeometryData(geo.GeoData, transaction);
                    structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, geoDataID, TableNames.Geometry);
                }

                // refresh id
                geo.ID = geoNodeId;
                // geo.ID is assigned just before these two calls, and they receive the object
                // rather than an id. The information lists are therefore saved against the new
                // node id.
                structureRepository.SaveInformationList(geo, transaction);
                structureRepository.SaveLangDepInfoList(geo, transaction);

                // Geometrie Modifikatoren
                int idGeoModX = -1;
                int idGeoModY = -1;
                int idGeoModZ = -1;
                // Axis numbers 1, 2 and 3 stand for X, Y and Z, and GetGeometryModificationList
                // uses the same numbers to put loaded modifiers back on ModX, ModY and ModZ. A
                // null modifier leaves its id at -1, and the -1 checks below then skip that axis's
                // link.
                if (geo.ModX != null)
                {
                    idGeoModX = this.SaveGeometryModification(geo.ModX, 1, transaction);
                }
                if (geo.ModY != null)
                {
                    idGeoModY = this.SaveGeometryModification(geo.ModY, 2, transaction);
                }
                if (geo.ModZ != null)
                {
                    idGeoModZ = this.SaveGeometryModification(geo.ModZ, 3, transaction);
                }
                if (idGeoModX != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, idGeoModX, TableNames.GeometryModification);
                }
                if (idGeoModY != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, idGeoModY, TableNames.GeometryModification);
                }
                if (idGeoModZ != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, idGeoModZ, TableNames.GeometryModification);
                }

                // Datei Liste anlegen und Link erstellen
                foreach (File file in geo.Files.Where(file => file != null))
                {
                    // Resetting each file's ID to -1 makes SaveFile store a fresh record that
                    // belongs to this geometry node. Null entries in Files are filtered out by the
                    // Where clause. Files are linked with Node as the child table, so each saved
                    // file is addressed as a node.
                    file.ID = -1;
                    int fileId = fileRepository.SaveFile(file, transaction);
                    structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, fileId, TableNames.Node);
                }

                // Only PhotometricGeometry carries photometry data, height records and maintenance
                // factors. For a plain Geometry the save ends after the files and the
                // luminaire-case check below.
                if (geo is PhotometricGeometry)
                {
                    PhotometricGeometry photoGeo = (PhotometricGeometry)geo;

                    // Like GeoData, the photometry data gets ID -1 so that a new row is always
                    // inserted and linked to the new node.
                    if (photoGeo.PhotoData != null)
                    {
                        photoGeo.PhotoData.ID = -1;
                        int photoDataID = photometryRepository.SavePhotometryData(photoGeo.PhotoData, transaction);
                        structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, photoDataID, TableNames.PhotometryData);
                    }

                    // Height records are deduplicated by their content. When a row with the same
                    // four heights already exists, its id is linked and nothing is inserted.
                    // Example: heights 2.5/2.5/3.0/3.0 matching existing row 7 link the node to 7;
                    // otherwise a new row is inserted and its id is linked.
                    if (photoGeo.CHeights != null)
                    {
                        int geoHeightLEOId = CheckGeometryHeightLEOInDB(photoGeo.CHeights, transaction);
                        if (geoHeightLEOId == -1)
                        {
                            photoGeo.CHeights.ID = -1;
                            geoHeightLEOId = SaveGeometryHeightLEO(photoGeo.CHeights, transaction);
                        }
                        structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, geoHeightLEOId, TableNames.GeometryHeightLightEmittingObject);
                    }

                    // Photometric_Maintenance_Factors_N
                    if (photoGeo.PhotometryMFs != null)
                    {
                        // Maintenance factors follow the same rule as the height records.
                        // CheckPhotometryMFInDB looks up a matching row, and only when that
                        // returns -1 is the entry saved as new, with its ID reset first. Several
                        // geometries can therefore end up linked to one factor row.
                        foreach (PhotometryMF photoMF in photoGeo.PhotometryMFs)
                        {
                            int photoMFID = photometryRepository.CheckPhotometryMFInDB(photoMF, transaction);
                            if (photoMFID == -1)
                            {
                                photoMF.ID = -1;
                                photoMFID = photometryRepository.SavePhotometryMF(photoMF, transaction);
                            }
                            structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, photoMFID, TableNames.Photometric_Maintenance_Factors_1);
                        }
                    }
                }
                
                // Ergänzende Geometry Objekte
                if (geo.NodeSubType == (int)NodeSubTypes.Luminaire_Case &&
                    geo.Parent != null && geo.Parent.NodeSubType == (int)NodeSubTypes.Luminaire_Case) // Aktiver Lampenkasten im Aktiven Lampenkasten)
                {
                    // Zwischenspeichern, da der Geometry-Minitree alle NodeBezüge zurücksetzt
                    repositoryStorage.TempIdTable.Add(geo, geo.Parent);
                }

                // Before this return, a Luminaire_Case whose parent is also a Luminaire_Case has
                // been entered in TempIdTable together with that parent. The parent relation is
                // kept there because, as the German comment notes, building the geometry mini-tree
                // resets the node references.
                return geoNodeId;
            }
            else // update
            {
                // In the update branch the existing node id is both the link parent and the return
                // value. No new node is created.
                int geoNodeId = geo.ID;

                // Geometry Data updaten oder neu anlegen + Link erstellen
                if (geo.GeoData != null)
                {
                    // SaveGeometryData updates the row in place when GeoData.ID is set and inserts
                    // a new row when it is -1. Either way, the previous Geometry-type link is then
                    // removed and one link to the resulting id is created, so the node keeps
                    // exactly one geometry data link made through this path.
                    int geoDataID = this.SaveGeometryData(geo.GeoData, transaction);
                    structureRepository.DeleteLinkByChildType(geoNodeId, (int)TableNames.Geometry, transaction);
                    structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, geoDataID, TableNames.Geometry);
                }

                // delete Information+Links
                structureRepository.DeleteAllInfoLinks(geoNodeId, transaction);
                // delete LanguageDependendInformation+Links
                structureRepository.DeleteAllLangDepInfoLinks(geoNodeId, transaction);

                // Information and language-dependent links are deleted before the lists are saved
                // again. Without this, every update would add a second set of information entries
                // to the node.
                structureRepository.DeleteAllNodeLinks(geoNodeId, transaction);
                structureRepository.SaveInformationList(geo, transaction);
                structureRepository.SaveLangDepInfoList(geo, transaction);

                // Modifier links are cleared before being recreated, so an axis whose modifier is
                // now null loses its link. Modifiers that already have an ID are updated in place
                // by SaveGeometryModification instead of being inserted again.
                structureRepository.DeleteLinkByChildType(geoNodeId, (int)TableNames.GeometryModification, transaction);

                // Geometrie Modifikatoren
                int idGeoModX = -1;
                int idGeoModY = -1;
                int idGeoModZ = -1;
                if (geo.ModX != null)
                {
                    idGeoModX = this.SaveGeometryModification(geo.ModX, 1, transaction);
                }
                if (geo.ModY != null)
                {
                    idGeoModY = this.SaveGeometryModification(geo.ModY, 2, transaction);
                }
                if (geo.ModZ != null)
                {
                    idGeoModZ = this.SaveGeometryModification(geo.ModZ, 3, transaction);
                }
                if (idGeoModX != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, idGeoModX, TableNames.GeometryModification);
                }
                if (idGeoModY != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, idGeoModY, TableNames.GeometryModification);
                }
                if (idGeoModZ != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, idGeoModZ, TableNames.GeometryModification);
                }

                // Dateien
                fileRepository.SaveFileList(geo.ID, geo.Files, transaction);

                // Photometrische Daten
                if (geo is PhotometricGeometry)
                {
                    // The photometry data is saved with its current ID, so it is updated when it
                    // already exists and inserted when its ID is -1. The new link is added without
                    // first removing the old PhotometryData link, as the German comment says.
                    PhotometricGeometry photoGeo = (PhotometricGeometry)geo;

                    // Photometrische Daten neu anlegen + Link erstellen (alten wird nicht gelöscht)    
                    if (photoGeo.PhotoData != null)
                    {
                        int photoID = photometryRepository.SavePhotometryData(photoGeo.PhotoData, transaction);
                        structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, photoID, TableNames.PhotometryData);
                    }

                    // GeometryHeightLightEmittingObject
                    structureRepository.DeleteLinkByChildType(geo.ID, (int)TableNames.GeometryHeightLightEmittingObject, transaction);
                    // The height-record link was deleted by child type just above. When CHeights
                    // is null the node is therefore left with no height link, and otherwise it is
                    // relinked to a matching or newly inserted row, as in the create branch.
                    if (photoGeo.CHeights != null)
                    {
                        int geoHeightLEOId = CheckGeometryHeightLEOInDB(photoGeo.CHeights, transaction);
                        if (geoHeightLEOId == -1)
                        {
                            photoGeo.CHeights.ID = -1;
                            geoHeightLEOId = SaveGeometryHeightLEO(photoGeo.CHeights, transaction);
                        }
                        structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, geoHeightLEOId, TableNames.GeometryHeightLightEmittingObject);
                    }

                    // Photometric_Maintenance_Factors_N
                    structureRepository.DeleteLinkByChildType(geo.ID, (int)TableNames.Photometric_Maintenance_Factors_1, transaction);
                    // Maintenance-factor links are also cleared by child type first, so the node
                    // ends up linked to exactly the entries in PhotometryMFs, each reused or
                    // inserted after a lookup.
                    if (photoGeo.PhotometryMFs != null)
                    {
                        foreach (PhotometryMF photoMF in photoGeo.PhotometryMFs)
                        {
                            int photoMFID = photometryRepository.CheckPhotometryMFInDB(photoMF, transaction);
                            if (photoMFID == -1)
                            {
                                photoMF.ID = -1;
                                photoMFID = photometryRepository.SavePhotometryMF(photoMF, transaction);
                            }
                            structureRepository.CreateLinkIfNotExists(geoNodeId, TableNames.Node, photoMFID, TableNames.Photometric_Maintenance_Factors_1);
                        }
                    }
                }

                // Ergänzende Geometry Objekte
                if (geo.NodeSubType == (int)NodeSubTypes.Luminaire_Case &&
                    geo.Parent != null && geo.Parent.NodeSubType == (int)NodeSubTypes.Luminaire_Case) // Aktiver Lampenkasten im Aktiven Lampenkasten)
                {
                    // Zwischenspeichern, da der Geometry-Minitree alle NodeBezüge zurücksetzt
                    repositoryStorage.TempIdTable.Add(geo, geo.Parent);
                }
                
                // The update branch returns the unchanged node id. Callers such as
                // SaveGeometryCombi link to this value.
                return geoNodeId;
            }
        }

        /// <summary>
        /// Speicht eine GeometryCombi-Komponente in der Datenbank
        /// </summary>
        /// <param name="geoCombi">GeometryCombi-Komponente</param>
        /// <returns>Id der GeometryCombi-Komponente in der Datenbank</returns>
        public int SaveGeometryCombi(GeometryCombi geoCombi, bool transaction)
        {
            // A combi stores no geometry data of its own. Its content is its information lists,
            // axis modifiers, child groups, geometries and files, each linked to the combi node.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            if (geoCombi.ID == -1)  // create new
            {
                // Combi nodes are always created with subtype 0, unlike geometries, which need a
                // NodeSubType.
                int geoCombiNodeId = structureRepository.CreateNewNode((int)NodeTypes.GeometryCombi, 0, string.Empty, transaction);

                geoCombi.ID = geoCombiNodeId;

                // DeleteAllNodeLinks runs on the freshly created node before anything is linked,
                // so the node starts with a clean set of links before children are attached.
                structureRepository.DeleteAllNodeLinks(geoCombi.ID, transaction);
                structureRepository.SaveInformationList(geoCombi, transaction);
                structureRepository.SaveLangDepInfoList(geoCombi, transaction);

                // Geometrie Modifikatoren
                int idGeoModX = -1;
                int idGeoModY = -1;
                int idGeoModZ = -1;
                // Modifiers use the same axis numbers 1/2/3 as SaveGeometry and are linked only
                // when present.
                if (geoCombi.ModX != null)
                {
                    idGeoModX = this.SaveGeometryModification(geoCombi.ModX, 1, transaction);
                }
                if (geoCombi.ModY != null)
                {
                    idGeoModY = this.SaveGeometryModification(geoCombi.ModY, 2, transaction);
                }
                if (geoCombi.ModZ != null)
                {
                    idGeoModZ = this.SaveGeometryModification(geoCombi.ModZ, 3, transaction);
                }
                if (idGeoModX != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, idGeoModX, TableNames.GeometryModification);
                }
                if (idGeoModY != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, idGeoModY, TableNames.GeometryModification);
                }
                if (idGeoModZ != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, idGeoModZ, TableNames.GeometryModification);
                }

                // Optional combi groups are saved through SaveGeometryCombiOptional, which itself
                // calls back into SaveGeometryCombi for its nested combis. The recursion goes as
                // deep as the object tree is nested.
                foreach (GeometryCombiOptional geoCombiOpt in geoCombi.GeometryCombiOptionals)
                {
                    int geoCombiOptID = this.SaveGeometryCombiOptional(geoCombiOpt, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, geoCombiOptID, TableNames.Node);
                }

                // Nested combis are saved by calling this method recursively. Each child's
                // returned node id is linked under this combi with Node as the child table.
                foreach (GeometryCombi geoCombiSub in geoCombi.GeometryCombis)
                {
                    int geoCombiSubID = this.SaveGeometryCombi(geoCombiSub, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, geoCombiSubID, TableNames.Node);
                }

                // Optional shape groups are saved through SaveGeometryOptional, which saves or
                // links their own geometries.
                foreach (GeometryOptional geoOpt in geoCombi.GeometryOptionals)
                {
                    int geoOptID = this.SaveGeometryOptional(geoOpt, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, geoOptID, TableNames.Node);
                }

                foreach (Geometry geo in geoCombi.Geometries)
                {
                    int geoId;
                    // LinkOnly geometries, such as lamps, filters and modules loaded by
                    // GetGeometryList, are not saved again. Only their existing node id is linked,
                    // so shared catalogue objects are referenced and not duplicated.
                    if (!geo.LinkOnly) 
                    {
                        geoId = this.SaveGeometry(geo, transaction);
                    }
                    else // is equal to a link
                    {
                        geoId = geo.ID;
                    }

                    // The -1 check skips linking a LinkOnly geometry that has no node id. A
                    // geometry saved through SaveGeometry always returns an id, because that
                    // method throws on an unknown subtype.
                    if (geoId != -1)
                    {
                        structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, geoId, TableNames.Node);
                    }
                }

                // Datei Liste anlegen und Link erstellen
                foreach (File file in geoCombi.Files)
                {
                    // Files are always inserted as new records for a new combi, the same way
                    // SaveGeometry treats them.
                    file.ID = -1;
                    int fileId = fileRepository.SaveFile(file, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, fileId, TableNames.Node);
                }

                // Returns the node id that was also written into geoCombi.ID, so a parent combi
                // calling this recursively links the child correctly.
                return geoCombiNodeId;
            }
            else // update
            {
                // The update keeps the combi's node and rebuilds its links. Information, node
                // links and modifier links are deleted, then all children are saved again and
                // relinked.
                int geoCombiNodeId = geoCombi.ID;

                // delete Information+Links
                structureRepository.DeleteAllInfoLinks(geoCombi.ID, transaction);
                // delete LanguageDependendInformation+Links
                structureRepository.DeleteAllLangDepInfoLinks(geoCombi.ID, transaction);
                structureRepository.SaveInformationList(geoCombi, transaction);
                structureRepository.SaveLangDepInfoList(geoCombi, transaction);

                // This runs after the information lists are saved but before any child is
                // relinked. The child links created below are therefore the only node links the
                // combi ends up with from this save.
                structureRepository.DeleteAllNodeLinks(geoCombi.ID, transaction);

                // Modifier links are removed by child type, and the ModX/ModY/ModZ modifiers that
                // are present are saved and linked again below.
                structureRepository.DeleteLinkByChildType(geoCombi.ID, (int)TableNames.GeometryModification, transaction);

                // Geometrie Modifikatoren
                int idGeoModX = -1;
                int idGeoModY = -1;
                int idGeoModZ = -1;
                if (geoCombi.ModX != null)
                {
                    idGeoModX = this.SaveGeometryModification(geoCombi.ModX, 1, transaction);
                }
                if (geoCombi.ModY != null)
                {
                    idGeoModY = this.SaveGeometryModification(geoCombi.ModY, 2, transaction);
                }
                if (geoCombi.ModZ != null)
                {
                    idGeoModZ = this.SaveGeometryModification(geoCombi.ModZ, 3, transaction);
                }
                if (idGeoModX != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, idGeoModX, TableNames.GeometryModification);
                }
                if (idGeoModY != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, idGeoModY, TableNames.GeometryModification);
                }
                if (idGeoModZ != -1)
                {
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, idGeoModZ, TableNames.GeometryModification);
                }

                // Each child group, nested combi and optional group is saved again. Children with
                // an ID are updated through their own update branches, and children with ID -1 are
                // inserted.
                foreach (GeometryCombiOptional geoCombiOpt in geoCombi.GeometryCombiOptionals)
                {
                    int geoCombiOptID = this.SaveGeometryCombiOptional(geoCombiOpt, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, geoCombiOptID, TableNames.Node);
                }

                foreach (GeometryCombi geoCombiSub in geoCombi.GeometryCombis)
                {
                    int geoCombiSubID = this.SaveGeometryCombi(geoCombiSub, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, geoCombiSubID, TableNames.Node);
                }

                foreach (GeometryOptional geoOpt in geoCombi.GeometryOptionals)
                {
                    int geoOptSubID = this.SaveGeometryOptional(geoOpt, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, geoOptSubID, TableNames.Node);
                }

                // The same LinkOnly rule as in the create branch applies: linked-only geometries
                // are referenced by id and not saved.
                foreach (Geometry geo in geoCombi.Geometries)
                {
                    int geoId;
                    if (!geo.LinkOnly)
                    {
                        geoId = this.SaveGeometry(geo, transaction);
                    }
                    else // is equal to a link
                    {
                        geoId = geo.ID;
                    }

                    if (geoId != -1)
                    {
                        structureRepository.CreateLinkIfNotExists(geoCombiNodeId, TableNames.Node, geoId, TableNames.Node);
                    }
                }

                // Files of an existing combi go through SaveFileList with the node id instead of
                // being inserted one by one.
                fileRepository.SaveFileList(geoCombi.ID, geoCombi.Files, transaction);

                return geoCombi.ID;
            }
        }

        /// <summary>
        /// Speicht eine GeometryCombiOptional-Komponente in der Datenbank
        /// </summary>
        /// <param name="geoCombiOpt">GeometryCombiOptional-Komponente</param>
        /// <returns>Id der GeometryCombiOptional-Komponente in der Datenbank</returns>
        public int SaveGeometryCombiOptional(GeometryCombiOptional geoCombiOpt, bool transaction)
        {
            // An optional combi group holds only information lists, nested combis and files. It
            // has no modifiers and no geometries of its own.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            if (geoCombiOpt.ID == -1)  // create new
            {
                // The node is created with subtype 0, and its id is written back into the object
                // before the information lists are saved from it.
                int geoCombiOptNodeId = structureRepository.CreateNewNode((int)NodeTypes.GeometryCombiOpt, 0, string.Empty, transaction);
                geoCombiOpt.ID = geoCombiOptNodeId;

                structureRepository.DeleteAllNodeLinks(geoCombiOpt.ID, transaction);
                structureRepository.SaveInformationList(geoCombiOpt, transaction);
                structureRepository.SaveLangDepInfoList(geoCombiOpt, transaction);

                // Nested combis are saved through SaveGeometryCombi, which can lead back into this
                // method through its own optional groups.
                foreach (GeometryCombi geoCombiSub in geoCombiOpt.GeometryCombis)
                {
                    int geoCombiSubID = this.SaveGeometryCombi(geoCombiSub, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiOptNodeId, TableNames.Node, geoCombiSubID, TableNames.Node);
                }

                // Datei Liste anlegen und Link erstellen
                foreach (File file in geoCombiOpt.Files)
                {
                    file.ID = -1; // alwais save, even if already in database
                    int fileId = fileRepository.SaveFile(file, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiOptNodeId, TableNames.Node, fileId, TableNames.Node);
                }

                return geoCombiOptNodeId;
            }
            else // update
            {
                // In the update branch the node links are cleared and rebuilt. Files are not
                // passed to SaveFileList here: each file is inserted again as a new record and
                // linked.
                int geoCombiOptNodeId = geoCombiOpt.ID;

                // Clearing the node links before relinking means combis that were removed from
                // GeometryCombis lose their link to this group.
                structureRepository.DeleteAllNodeLinks(geoCombiOpt.ID, transaction);
                structureRepository.SaveInformationList(geoCombiOpt, transaction);
                structureRepository.SaveLangDepInfoList(geoCombiOpt, transaction);

                foreach (GeometryCombi geoCombiSub in geoCombiOpt.GeometryCombis)
                {
                    int geoCombiSubID = this.SaveGeometryCombi(geoCombiSub, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiOptNodeId, TableNames.Node, geoCombiSubID, TableNames.Node);
                }

                // Datei Liste anlegen und Link erstellen
                foreach (File file in geoCombiOpt.Files)
                {
                    file.ID = -1; // alwais save, even if already in database
                    int fileId = fileRepository.SaveFile(file, transaction);
                    structureRepository.CreateLinkIfNotExists(geoCombiOptNodeId, TableNames.Node, fileId, TableNames.Node);
                }

                return geoCombiOptNodeId;
            }
        }

        /// <summary>
        /// Speicht eine GeometryOptional-Formengruppe
        /// </summary>
        /// <param name="geoOpt">GeometryOptional-Formengruppe</param>
        /// <returns>ID der GeometryOptional-Formengruppe</returns>
        public int SaveGeometryOptional(GeometryOptional geoOpt, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            // A GeometryOptional groups geometries. Its geometries are saved or linked by id, and
            // its files are inserted as new records in both branches.
            if (geoOpt.ID == -1)  // create new
            {
                // The node is created with subtype 0, and the returned id is written into
                // geoOpt.ID so the information-list calls and the links below use it.
                int geoOptNodeId = structureRepository.CreateNewNode((int)NodeTypes.GeometryOpt, 0, string.Empty, transaction);
                geoOpt.ID = geoOptNodeId;

                structureRepository.DeleteAllNodeLinks(geoOpt.ID, transaction);
                structureRepository.SaveInformationList(geoOpt, transaction);
                structureRepository.SaveLangDepInfoList(geoOpt, transaction);

                foreach (Geometry geo in geoOpt.Geometries)
                {
                    // geoId starts as the geometry's stored id and is replaced only when the
                    // geometry is saved. A LinkOnly geometry is therefore linked by its existing
                    // id without being written again.
                    int geoId = geo.ID;
                    if (!geo.LinkOnly)
                    {
                        geoId = this.SaveGeometry(geo, transaction);
                    }
                    structureRepository.CreateLinkIfNotExists(geoOptNodeId, TableNames.Node, geoId, TableNames.Node);
                }

                // Datei Liste anlegen und Link erstellen
                foreach (File file in geoOpt.Files)
                {
                    file.ID = -1; // alwais save, even if already in database
                    int fileId = fileRepository.SaveFile(file, transaction);
                    structureRepository.CreateLinkIfNotExists(geoOptNodeId, TableNames.Node, fileId, TableNames.Node);
                }

                return geoOptNodeId;
            }
            else // update
            {
                // The update keeps the node, clears its node links and re-saves the information
                // lists and all children, as the create branch does.
                int geoOptNodeId = geoOpt.ID;

                structureRepository.DeleteAllNodeLinks(geoOpt.ID, transaction);
                structureRepository.SaveInformationList(geoOpt, transaction);
                structureRepository.SaveLangDepInfoList(geoOpt, transaction);

                foreach (Geometry geo in geoOpt.Geometries)
                {
                    int geoId = geo.ID;
                    if (!geo.LinkOnly)
                    {
                        geoId = this.SaveGeometry(geo, transaction);
                    }
                    structureRepository.CreateLinkIfNotExists(geoOptNodeId, TableNames.Node, geoId, TableNames.Node);
                }

                // Files are inserted again as new records and linked on every update, not
                // synchronised through SaveFileList.
                foreach (File file in geoOpt.Files)
                {
                    file.ID = -1; // alwais save, even if already in database
                    int fileId = fileRepository.SaveFile(file, transaction);
                    structureRepository.CreateLinkIfNotExists(geoOptNodeId, TableNames.Node, fileId, TableNames.Node);
                }

                return geoOptNodeId;
            }
        }

        /// <summary>
        /// Speichert einen Geometriemodifikator in die Datenbank
        /// </summary>
        /// <param name="geoMod">Geometriemodifikator</param>
        /// <param name="axis">Gibt die Achse an 
        /// 1 = X Achse
        /// 2 = Y Achse
        /// 3 = Z Achse</param>
        /// <returns>Schlüssel der Geometriemodifikatorgruppe in der Datenbank</returns>
        public int SaveGeometryModification(GeometryModification geoMod, int axis, bool transaction)
        {
            // The axis is passed in separately and is not read from geoMod.Axis. The caller
            // decides which axis column is stored, and SaveGeometry and SaveGeometryCombi pass 1,
            // 2 and 3 for ModX, ModY and ModZ.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // ID -1 selects the insert branch. The new id comes from GetNextFreeId for the
            // GeometryModification table and is written into geoMod before the insert.
            if (geoMod.ID == -1) // create new
            {
                int geoModID = structureRepository.GetNextFreeId("GeometryModification", transaction);
                geoMod.ID = geoModID;

                // Speicherung der übergebenen Werte.
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                // Parameters are added in the order their placeholders appear in the INSERT
                // statement. Keep that order when adding or removing a column.
                dbCmpParams.Add(new OleDatabaseCommandParameter("ID", OleDbType.Integer, geoMod.ID));
                dbCmpParams.Add(new OleDatabaseCommandParameter("Axis", OleDbType.Integer, axis));
                dbCmpParams.Add(new OleDatabaseCommandParameter("MinAngle", OleDbType.Double, geoMod.MinAngle));
                dbCmpParams.Add(new OleDatabaseCommandParameter("MaxAngle", OleDbType.Double, geoMod.MaxAngle));
                dbCmpParams.Add(new OleDatabaseCommandParameter("Step", OleDbType.Double, geoMod.Step));
                dbCmpParams.Add(new OleDatabaseCommandParameter("DefaultAngle", OleDbType.Double, geoMod.DefaultAngle));
                dbCmpParams.Add(new OleDatabaseCommandParameter("BasicAngle", OleDbType.Double, geoMod.BasicAngle));
                dbCmpParams.Add(new OleDatabaseCommandParameter("Displacement", OleDbType.Double, geoMod.Displacement));
                dbCmpParams.Add(new OleDatabaseCommandParameter("MinDisplacement", OleDbType.Double, geoMod.MinDisplacement));
                dbCmpParams.Add(new OleDatabaseCommandParameter("MaxDisplacement", OleDbType.Double, geoMod.MaxDisplacement));

                // Werte speichern
                if (this.ExecuteDBNonQuery("INSERT INTO GeometryModification (ID, Axis, MinAngle, MaxAngle, Step, DefaultAngle, BasicAngle, Displacement, MinDisplacement, MaxDisplacement) VALUES ([ID:], [Axis:], [MinAngle:], [MaxAngle:], [Step:], [DefaultAngle:], [BasicAngle:], [Displacement:], [MinDisplacement:], [MaxDisplacement:])", dbCmpParams, transaction) != 1)
                {
                    // The insert must report exactly one affected row. Any other count raises an
                    // exception, which leaves the caller's transaction to deal with the partial
                    // save.
                    throw new Exception("Cannot save Geometry Modification");
                }

                return geoModID;
            }
            else // update
            {
                // In the update statement ID comes last, matching the WHERE placeholder that
                // follows the SET list, so ID is added as the final parameter.
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                dbCmpParams.Add(new OleDatabaseCommandParameter("Axis", OleDbType.Integer, axis));
                dbCmpParams.Add(new OleDatabaseCommandParameter("MinAngle", OleDbType.Double, geoMod.MinAngle));
                dbCmpParams.Add(new OleDatabaseCommandParameter("MaxAngle", OleDbType.Double, geoMod.MaxAngle));
                dbCmpParams.Add(new OleDatabaseCommandParameter("Step", OleDbType.Double, geoMod.Step));
                dbCmpParams.Add(new OleDatabaseCommandParameter("DefaultAngle", OleDbType.Double, geoMod.DefaultAngle));
                dbCmpParams.Add(new OleDatabaseCommandParameter("BasicAngle", OleDbType.Double, geoMod.BasicAngle));
                dbCmpParams.Add(new OleDatabaseCommandParameter("Displacement", OleDbType.Double, geoMod.Displacement));
                dbCmpParams.Add(new OleDatabaseCommandParameter("MinDisplacement", OleDbType.Double, geoMod.MinDisplacement));
                dbCmpParams.Add(new OleDatabaseCommandParameter("MaxDisplacement", OleDbType.Double, geoMod.MaxDisplacement));
                dbCmpParams.Add(new OleDatabaseCommandParameter("ID", OleDbType.Integer, geoMod.ID));

                // Werte updaten
                if (this.ExecuteDBNonQuery("UPDATE GeometryModification SET Axis=[Axis:], MinAngle=[MinAngle:], MaxAngle=[MaxAngle:], Step=[Step:], DefaultAngle=[DefaultAngle:], BasicAngle=[BasicAngle:], Displacement=[Displacement:], MinDisplacement=[MinDisplacement:], MaxDisplacement=[MaxDisplacement:] WHERE ID=[ID:]", dbCmpParams, transaction) != 1)
                {
                    // Zero affected rows, for example when no GeometryModification row has
                    // geoMod.ID, also ends up here and throws, so a stale ID is not silently
                    // ignored.
                    throw new Exception("Cannot update Geometry Modification");
                }

                // On update the existing id is returned unchanged, so the caller's link points at
                // the same row as before.
                return geoMod.ID;
            }
        }

        /// <summary>
        /// Speichern der Geometrie Daten einer Geometrie Komponente.
        /// </summary>
        /// <param name="geoData">GeometryData Objekt</param>
        /// <returns>Id des GeometryData Objkets</returns>
        public int SaveGeometryData(GeometryData geoData, bool transaction)
        {
            // Writes one row of the Geometry table, which stores type, 2D/3D shape ids, sizes,
            // colour and two flags. The object's Shape2D and Shape3D values go into the Shape2DID
            // and Shape3DID columns.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            if (geoData.ID == -1) // create new
            {
                // The new id is taken from GetNextFreeId for the Geometry table and stored in the
                // object before the insert, so the caller can read it from either the return value
                // or geoData.ID.
                geoData.ID = structureRepository.GetNextFreeId("Geometry", transaction);

                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                OleDatabaseCommandParameter ID = new OleDatabaseCommandParameter("ID", OleDbType.Integer, geoData.ID);
                OleDatabaseCommandParameter GeometryTypeID = new OleDatabaseCommandParameter("GeometryTypeID", OleDbType.Integer, geoData.GeometryTypeID);
                OleDatabaseCommandParameter Shape2DID = new OleDatabaseCommandParameter("Shape2DID", OleDbType.Integer, geoData.Shape2D);
                OleDatabaseCommandParameter Shape3DID = new OleDatabaseCommandParameter("Shape3DID", OleDbType.Integer, geoData.Shape3D);
                OleDatabaseCommandParameter SizeX = new OleDatabaseCommandParameter("SizeX", OleDbType.Double, geoData.SizeX);
                OleDatabaseCommandParameter SizeY = new OleDatabaseCommandParameter("SizeY", OleDbType.Double, geoData.SizeY);
                OleDatabaseCommandParameter SizeZ = new OleDatabaseCommandParameter("SizeZ", OleDbType.Double, geoData.SizeZ);
                OleDatabaseCommandParameter Color = new OleDatabaseCommandParameter("Color", OleDbType.Integer, geoData.Color);
                OleDatabaseCommandParameter IncludedInMeasurement = new OleDatabaseCommandParameter("IncludedInMeasurement", OleDbType.Boolean, geoData.IncludedInMeasurement);
                OleDatabaseCommandParameter Rotatable = new OleDatabaseCommandParameter("Rotatable", OleDbType.Boolean, geoData.Rotatable);

                // The parameters are added in the same order as the INSERT column list, starting
                // with ID.
                dbParams.Add(ID);
                dbParams.Add(GeometryTypeID);
                dbParams.Add(Shape2DID);
                dbParams.Add(Shape3DID);
                dbParams.Add(SizeX);
                dbParams.Add(SizeY);
                dbParams.Add(SizeZ);
                dbParams.Add(Color);
                dbParams.Add(IncludedInMeasurement);
                dbParams.Add(Rotatable);

                if (this.ExecuteDBNonQuery("INSERT INTO Geometry (ID, GeometryTypeID, Shape2DID, Shape3DID, SizeX, SizeY, SizeZ, Color, IncludedInMeasurement, Rotatable) VALUES ([ID:], [GeometryTypeID:], [Shape2DID:], [Shape3DID:], [SizeX:], [SizeY:], [SizeZ:], [Color:], [IncludedInMeasurement:], [Rotatable:])", dbParams, transaction) != 1)
                {
                    // A row count other than one throws an exception without a message.
                    throw new Exception();
                }

                return geoData.ID;
            }
            else
            {
                // The update branch builds the same parameters but adds ID last, matching the
                // WHERE clause at the end of the UPDATE statement.
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                OleDatabaseCommandParameter GeometryTypeID = new OleDatabaseCommandParameter("GeometryTypeID", OleDbType.Integer, geoData.GeometryTypeID);
                OleDatabaseCommandParameter Shape2DID = new OleDatabaseCommandParameter("Shape2DID", OleDbType.Integer, geoData.Shape2D);
                OleDatabaseCommandParameter Shape3DID = new OleDatabaseCommandParameter("Shape3DID", OleDbType.Integer, geoData.Shape3D);
                OleDatabaseCommandParameter SizeX = new OleDatabaseCommandParameter("SizeX", OleDbType.Double, geoData.SizeX);
                OleDatabaseCommandParameter SizeY = new OleDatabaseCommandParameter("SizeY", OleDbType.Double, geoData.SizeY);
                OleDatabaseCommandParameter SizeZ = new OleDatabaseCommandParameter("SizeZ", OleDbType.Double, geoData.SizeZ);
                OleDatabaseCommandParameter Color = new OleDatabaseCommandParameter("Color", OleDbType.Integer, geoData.Color);
                OleDatabaseCommandParameter IncludedInMeasurement = new OleDatabaseCommandParameter("IncludedInMeasurement", OleDbType.Boolean, geoData.IncludedInMeasurement);
                OleDatabaseCommandParameter Rotatable = new OleDatabaseCommandParameter("Rotatable", OleDbType.Boolean, geoData.Rotatable);
                OleDatabaseCommandParameter ID = new OleDatabaseCommandParameter("ID", OleDbType.Integer, geoData.ID);

                dbCmpParams.Add(GeometryTypeID);
                dbCmpParams.Add(Shape2DID);
                dbCmpParams.Add(Shape3DID);
                dbCmpParams.Add(SizeX);
                dbCmpParams.Add(SizeY);
                dbCmpParams.Add(SizeZ);
                dbCmpParams.Add(Color);
                dbCmpParams.Add(IncludedInMeasurement);
                dbCmpParams.Add(Rotatable);
                dbCmpParams.Add(ID);

                if (this.ExecuteDBNonQuery("UPDATE Geometry SET GeometryTypeID=[GeometryTypeID:], Shape2DID=[Shape2DID:], Shape3DID=[Shape3DID:], SizeX=[SizeX:], SizeY=[SizeY:], SizeZ=[SizeZ:], Color=[Color:], IncludedInMeasurement=[IncludedInMeasurement:], Rotatable=[Rotatable:] WHERE ID=[ID:]", dbCmpParams, transaction) != 1)
                {
                    // An update that does not touch exactly one row throws. Note that the message
                    // text it uses names article information, not geometry.
                    throw new Exception("Update Article-Information failed");
                }

                return geoData.ID;
            }
        }

        /// <summary>
        /// Überprüft, ob die GeometryHeightLEO bereits in der Datenbank vorhanden ist.
        /// </summary>
        /// <param name="geoHeightLEO">geoHeightLEO Objekt</param>
        /// <returns>GeometryHeightLEO Id aus der DB oder -1</returns>
        public int CheckGeometryHeightLEOInDB(GeometryHeightLEO geoHeightLEO, bool transaction)
        {
            // Looks up an existing height row by value instead of by id. The four heights are
            // compared for exact equality, so 2.5 and 2.50001 count as different rows.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter cHeight0 = new OleDatabaseCommandParameter("HeightC0", OleDbType.Double, geoHeightLEO.HeightC0);
            OleDatabaseCommandParameter cHeight90 = new OleDatabaseCommandParameter("HeightC90", OleDbType.Double, geoHeightLEO.HeightC90);
            OleDatabaseCommandParameter cHeight180 = new OleDatabaseCommandParameter("HeightC180", OleDbType.Double, geoHeightLEO.HeightC180);
            OleDatabaseCommandParameter cHeight270 = new OleDatabaseCommandParameter("HeightC270", OleDbType.Double, geoHeightLEO.HeightC270);

            dbCmpParams.Add(cHeight0);
            dbCmpParams.Add(cHeight90);
            dbCmpParams.Add(cHeight180);
            dbCmpParams.Add(cHeight270);

            // Only the ID column is selected. The object's own ID is not part of the filter, so
            // this finds any row with identical content.
            DataTable heightLeoTbl = this.ExecuteDBQuery("SELECT ID FROM GeometryHeightLightEmittingObject WHERE HeightC0=[HeightC0:] AND HeightC90=[HeightC90:] AND HeightC180=[HeightC180:] AND HeightC270=[HeightC270:]", dbCmpParams, transaction);
            int rows = heightLeoTbl.Rows.Count;
            // When several rows have the same four heights, the first row returned is used. When
            // none match, -1 tells SaveGeometry to insert a new row.
            if (rows > 0)
            {
                return Convert.ToInt32(heightLeoTbl.Rows[0]["ID"]);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Speichern einer GeometryHeightLEO
        /// </summary>
        /// <param name="geoHeightData">GeometryHeightLEO Objekt</param>
        /// <returns>GeometryHeightLEO Id</returns>
        public int SaveGeometryHeightLEO(GeometryHeightLEO geoHeightData, bool transaction)
        {
            // Only the insert branch writes data. SaveGeometry resets CHeights.ID to -1 before
            // calling, so that branch is the one it reaches.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            if (geoHeightData.ID == -1) // create new
            {
                // The id comes from GetNextFreeId for GeometryHeightLightEmittingObject and is
                // stored in the object, so the same instance can later be matched and linked by
                // id.
                geoHeightData.ID = structureRepository.GetNextFreeId("GeometryHeightLightEmittingObject", transaction);

                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                OleDatabaseCommandParameter ID = new OleDatabaseCommandParameter("ID", OleDbType.Integer, geoHeightData.ID);
                OleDatabaseCommandParameter cHeight0 = new OleDatabaseCommandParameter("HeightC0", OleDbType.Double, geoHeightData.HeightC0);
                OleDatabaseCommandParameter cHeight90 = new OleDatabaseCommandParameter("HeightC90", OleDbType.Double, geoHeightData.HeightC90);
                OleDatabaseCommandParameter cHeight180 = new OleDatabaseCommandParameter("HeightC180", OleDbType.Double, geoHeightData.HeightC180);
                OleDatabaseCommandParameter cHeight270 = new OleDatabaseCommandParameter("HeightC270", OleDbType.Double, geoHeightData.HeightC270);

                dbCmpParams.Add(ID);
                dbCmpParams.Add(cHeight0);
                dbCmpParams.Add(cHeight90);
                dbCmpParams.Add(cHeight180);
                dbCmpParams.Add(cHeight270);

                // The parameter order ID, C0, C90, C180, C270 matches the column list of the
                // INSERT. A row count other than one throws.
                if (this.ExecuteDBNonQuery("INSERT INTO GeometryHeightLightEmittingObject (ID, HeightC0, HeightC90, HeightC180, HeightC270) VALUES ([ID:], [HeightC0:], [HeightC90:], [HeightC180:], [HeightC270:])", dbCmpParams, transaction) != 1)
                {
                    throw new Exception();
                }

                return geoHeightData.ID;
            }
            else // update
            {
                throw new Exception("GeometryHeightLEO-Update not implemented");    
            }
        }

        /// <summary>
        /// Liefert Tabelle mit allen möglichen Geometrien anhand des übergebenen MountingType 
        /// und der GUI-Shape in Abhängigkeit mit den ausgewählten GUI-Einstellungen.
        /// </summary>
        /// <param name="dialuxMountingTypeID">DialuxMountingType Id</param>
        /// <param name="guiShapeID">GUI-Shape Id</param>
        /// <returns>Tabelle mit Werten LuminaireTypeInformation</returns>
        public DataTable GetAvailableGeometries(int dialuxMountingTypeID, int guiShapeID, bool transaction)
        {
            // Returns the raw DataTable without mapping it to objects. Callers read the
            // LuminaireTypeInformation columns by name, and a combination with no matches gives an
            // empty table.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter ID1 = new OleDatabaseCommandParameter("MountingTypeID", OleDbType.Integer, dialuxMountingTypeID);
            OleDatabaseCommandParameter ID2 = new OleDatabaseCommandParameter("GUIShapeID", OleDbType.Integer, guiShapeID);

            dbCmpParams.Add(ID1);
            dbCmpParams.Add(ID2);

            // Both filters must match, so a mounting type paired with a GUI shape it has no
            // entries for yields zero rows.
            DataTable dt = this.ExecuteDBQuery(@"SELECT LuminaireTypeInformation.ID, LuminaireTypeInformation.MountingType, LuminaireTypeInformation.GUIShapeID, LuminaireTypeInformation.LumDistType, LuminaireTypeInformation.Shape3D, LuminaireTypeInformation.Shape2D, LuminaireTypeInformation.DataItemPosY, LuminaireTypeInformation.LeoPosX, LuminaireTypeInformation.LeoPosY, LuminaireTypeInformation.LeoPosZ, LuminaireTypeInformation.DefaultDistanceID, LuminaireTypeInformation.MountingHeightID, LuminaireTypeInformation.DataItemTextXID, LuminaireTypeInformation.DataItemTextYID, LuminaireTypeInformation.DataItemTextZID, LuminaireTypeInformation.LeoTextXID, LuminaireTypeInformation.LeoTextYID, LuminaireTypeInformation.LeoTextZID, LuminaireTypeInformation.Picture, LuminaireTypeInformation.Comment
            FROM LuminaireTypeInformation
            WHERE LuminaireTypeInformation.MountingType=[MountingTypeID:] AND LuminaireTypeInformation.GUIShapeID=[GUIShapeID:]", dbCmpParams, transaction);

            // The table has one row for each LuminaireTypeInformation entry that matches both the
            // mounting type and the GUI shape.
            return dt;
        }

        /// <summary>
        /// Liefert Tabelle mit den zur verfügung stehenden Geometriewerten anhand der übergebenen NodeID.
        /// </summary>
        /// <param name="geoID">Node Id des Geometrieschlüssels</param>
        /// <returns>Tabelle mit Werten LuminaireTypeInformation</returns>
        public DataTable GetGeometryValues(int geoID, bool transaction)
        {
            // Uses the same column list as GetAvailableGeometries but filters on the
            // LuminaireTypeInformation ID, so the result has at most the rows sharing that ID.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter ID1 = new OleDatabaseCommandParameter("GeoID", OleDbType.Integer, geoID);

            dbCmpParams.Add(ID1);

            // geoID is matched against LuminaireTypeInformation.ID and not against a structure
            // node id. An unknown id returns an empty table.
            DataTable dt = this.ExecuteDBQuery(@"SELECT LuminaireTypeInformation.ID, LuminaireTypeInformation.MountingType, LuminaireTypeInformation.GUIShapeID, LuminaireTypeInformation.LumDistType, LuminaireTypeInformation.Shape3D, LuminaireTypeInformation.Shape2D, LuminaireTypeInformation.DataItemPosY, LuminaireTypeInformation.LeoPosX, LuminaireTypeInformation.LeoPosY, LuminaireTypeInformation.LeoPosZ, LuminaireTypeInformation.DefaultDistanceID, LuminaireTypeInformation.MountingHeightID, LuminaireTypeInformation.DataItemTextXID, LuminaireTypeInformation.DataItemTextYID, LuminaireTypeInformation.DataItemTextZID, LuminaireTypeInformation.LeoTextXID, LuminaireTypeInformation.LeoTextYID, LuminaireTypeInformation.LeoTextZID, LuminaireTypeInformation.Picture, LuminaireTypeInformation.Comment
            FROM LuminaireTypeInformation
            WHERE LuminaireTypeInformation.ID = [GeoID:]", dbCmpParams, transaction);

            return dt;
        }

        /// <summary>
        /// Liefert die zur verfügung stehenden Geomtriewerte anhand der übergebenen Montage-Art und Geometeirenummer
        /// </summary>
        /// <param name="mountingTypeID">Montage-Art id</param>
        /// <param name="shape3DID">Geometrienummer</param>
        /// <returns>Tabelle mit Ergebnis</returns>
        public DataTable GetLuminaireGeometry(int mountingTypeID, int shape3DID, bool transaction)
        {
            // Reads the GeometryValues flags, which state which fields are enabled for a given
            // mounting type and 3D shape.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter p1 = new OleDatabaseCommandParameter("MountingTypeID", OleDbType.Integer, mountingTypeID);
            OleDatabaseCommandParameter p2 = new OleDatabaseCommandParameter("Shape3DID", OleDbType.Integer, shape3DID);

            dbCmpParams.Add(p1);
            dbCmpParams.Add(p2);

            // Only the flag columns and Shape2D are selected. The table is returned as is, and an
            // unknown combination gives zero rows.
            DataTable dt = this.ExecuteDBQuery(@"SELECT Shape2D, DefaultDistanceEnabled, MountingHeightEnabled,
            DataItemWidthEnabled, DataItemLengthEnabled, DataItemHeightEnabled, LeoWidthEnabled, 
            LeoLengthEnabled, PictureSet, Recessed FROM GeometryValues 
            WHERE MountingType=[MountingTypeID:] AND Shape3D=[Shape3DID:]", dbCmpParams, transaction);

            return dt;
        }

        /// <summary>
        /// Löscht eine geometrieHeightLEO anhand der ID
        /// </summary>
        /// <param name="geoHeightLEOIDs">Liste von geoHeightLEO-Iuds, die zu löschen sind.</param>
        public void DeleteGeometryHeightLEO(List<int> geoHeightLEOIDs, bool transaction)
        {
            // An empty list sends no statement to the database.
            if (geoHeightLEOIDs.Count > 0)
            {
                string ids = string.Empty;
                foreach (int id in geoHeightLEOIDs)
                {
                    // The ids are joined into a comma list. Example: [3, 8, 15] builds "3,8,15,"
                    // and TrimEnd turns it into "3,8,15", giving the query ... WHERE ID In
                    // (3,8,15).
                    ids += id + ",";
                }
                ids = ids.TrimEnd(',');
                if (ids == string.Empty)
                {
                    return;
                }
                // The ids are written straight into the statement text and no parameters are
                // passed. The delete affects only the listed height rows; any links pointing at
                // them are left as they are.
                string query = "DELETE FROM GeometryHeightLightEmittingObject WHERE ID In (" + ids + ")";
                this.ExecuteDBNonQuery(query, null, transaction);
            }
        }

        /// <summary>
        /// Holt einen Geometriemodifikator anhand einer Geometriedaten-Id
        /// </summary>
        /// <param name="geometryModID">Geometriemodifikator-Id</param>
        /// <returns>GeometryModification-Modifikator</returns>
        public GeometryModification GetGeometryModification(int geometryModID, bool transaction)
        {
            // Returns null when no row has the given id, so callers such as
            // GetGeometryModificationList must check for null before using the result.
            GeometryModification geoMod = null;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter ID1 = new OleDatabaseCommandParameter("GeoModID", OleDbType.Integer, geometryModID);

            dbCmpParams.Add(ID1);

            // Only the data columns are read. The ID is not selected, and the result takes it from
            // the argument.
            DataTable dt = this.ExecuteDBQuery(@"SELECT GeometryModification.Axis, GeometryModification.MinAngle, GeometryModification.MaxAngle, GeometryModification.Step, GeometryModification.DefaultAngle, GeometryModification.BasicAngle, GeometryModification.Displacement, GeometryModification.MinDisplacement, GeometryModification.MaxDisplacement
            FROM GeometryModification
            WHERE GeometryModification.ID=[GeoModID:]", dbCmpParams, transaction);

            // Objekt erstellen, wenn Ergebniszeilen vorhanden
            int rows = dt.Rows.Count;
            // When several rows have the same ID, only the first row is used.
            if (rows > 0)
            {
                geoMod = new GeometryModification();
                geoMod.ID = geometryModID;
                geoMod.Axis = Convert.ToInt32(dt.Rows[0]["Axis"]);
                geoMod.MaxAngle = Convert.ToDouble(dt.Rows[0]["MaxAngle"]);
                geoMod.MinAngle = Convert.ToDouble(dt.Rows[0]["MinAngle"]);
                geoMod.Step = Convert.ToDouble(dt.Rows[0]["Step"]);
                geoMod.DefaultAngle = Convert.ToDouble(dt.Rows[0]["DefaultAngle"]);
                geoMod.BasicAngle = Convert.ToDouble(dt.Rows[0]["BasicAngle"]);
                geoMod.Displacement = Convert.ToDouble(dt.Rows[0]["Displacement"]);
                // MinDisplacement and MaxDisplacement may be NULL in the table. In that case they
                // keep the default value of a new GeometryModification, while the other columns
                // are converted directly.
                if (dt.Rows[0]["MinDisplacement"] != DBNull.Value)
                {
                    geoMod.MinDisplacement = Convert.ToDouble(dt.Rows[0]["MinDisplacement"]);
                }
                if (dt.Rows[0]["MaxDisplacement"] != DBNull.Value)
                {
                    geoMod.MaxDisplacement = Convert.ToDouble(dt.Rows[0]["MaxDisplacement"]);
                }
            }

            return geoMod;
        }

        /// <summary>
        /// Holt die Geometriekomponenten (Geometry bzw. GeometryCombi) anhand einer Node-Id
        /// </summary>
        /// <param name="nodeID">Node Id</param>
        /// <param name="langID">Language Id</param>
        /// <returns>Liste von Geomtriekomponenten</returns>
        public List<Geometry> GetGeometryList(int nodeID, int langID, bool transaction)
        {
            // The geometries below one node are gathered in two passes: modules first, then
            // Geometry-type sub-nodes, which are dispatched by subtype. The order of the returned
            // list follows this, with all modules ahead of the other geometries.
            RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            ModuleRepository moduleRepository = Locator.Resolve<ModuleRepository>();
            LampRepository lampRepository = Locator.Resolve<LampRepository>();
            FilterRepository filterRepository = Locator.Resolve<FilterRepository>();

            List<Geometry> geoList = new List<Geometry>();

            // Modul
            {
                // Modules are loaded through ModuleRepository and marked LinkOnly, so saving a
                // parent combi or optional group links them by id and does not rewrite them.
                List<Node> moduleNodes = structureRepository.GetSubNodes(nodeID, (int)NodeTypes.Module, transaction);
                foreach (Node node in moduleNodes)
                {
                    if (node.Type == NodeTypes.Module)
                    {
                        Module module = moduleRepository.GetModule(node.Id, langID, transaction);
                        module.LinkOnly = true;
                        geoList.Add(module);
                    }
                }
            }

            // Lampe + Filter
            {
                // Geometry sub-nodes are the nodes handed to the subtype switch and the cache
                // checks below.
                List<Node> nodes = structureRepository.GetSubNodes(nodeID, (int)NodeTypes.Geometry, transaction);
                foreach (Node node in nodes)
                {
                    // When catalogue caching is on, an object already cached under this node id is
                    // reused as the same instance and no database read is made. Slot 0 of
                    // ObjectCacheStats counts these hits.
                    if (repositoryStorage.UseCatalogueCache && repositoryStorage.ObjectCache.ContainsKey(node.Id))
                    {
                        geoList.Add((Geometry)repositoryStorage.ObjectCache.GetItem(node.Id));
                        repositoryStorage.ObjectCacheStats[0] += 1;
                        continue;
                    }

                    // Each case in the switch ends with continue, which moves on to the next node.
                    // Only subtypes without a case fall through to the GetGeometry call after the
                    // switch.
                    if (node.Type == NodeTypes.Geometry)
                    {
                        switch ((NodeSubTypes)node.SubType)
                        {
                            // Lamps are loaded through LampRepository, marked LinkOnly, and added
                            // to the cache when caching is on. Slot 1 of ObjectCacheStats counts
                            // these additions.
                            case NodeSubTypes.Lamp:
                                {
                                    LampGeometry l = lampRepository.GetLamp(node.Id, langID, transaction);
                                    l.LinkOnly = true;
                                    geoList.Add(l);
                                    if (repositoryStorage.UseCatalogueCache)
                                    {
                                        repositoryStorage.ObjectCache.Add(node.Id, l);
                                        repositoryStorage.ObjectCacheStats[1] += 1;
                                    }
                                    continue; // since no LDC Info for Lamp, continue on next node level
                                }
                            case NodeSubTypes.Filter:
                                {
                                    // With GetOnlyLdcInfos set, filters are skipped entirely:
                                    // nothing is loaded, added or cached for them.
                                    if (repositoryStorage.GetOnlyLdcInfos) { continue; } // no Filter searched
                                    Filter f = filterRepository.GetFilter(node.Id, transaction);
                                    f.LinkOnly = true;
                                    geoList.Add(f);
                                    if (repositoryStorage.UseCatalogueCache)
                                    {
                                        repositoryStorage.ObjectCache.Add(node.Id, f);
                                        repositoryStorage.ObjectCacheStats[1] += 1;
                                    }
                                    continue; // since no LDC Info for Filter, continue on next node level
                                }
                            // Equipment, photometric geometries and luminaire cases are read by
                            // their own loaders and are not put into the object cache by this
                            // method, so they are read again on every call.
                            case NodeSubTypes.Equipment:
                                {
                                    Equipment eGeo = this.GetEquipmentGeometry(node.Id, langID, transaction);
                                    geoList.Add(eGeo);
                                    continue;
                                }
                            case NodeSubTypes.PhotometricGeometry:
                                {
                                    PhotometricGeometry photoGeo = this.GetPhotometricGeometry(node.Id, langID, transaction);
                                    geoList.Add(photoGeo);
                                    continue;
                                }
                            // GetLuminaireCase also registers the case in TempIdTable, so this
                            // list call has that side effect for every luminaire case it meets.
                            case NodeSubTypes.Luminaire_Case:
                                {
                                    Geometry lGeo = this.GetLuminaireCase(node.Id, langID, transaction);
                                    geoList.Add(lGeo);
                                    continue;
                                }
                        }

                        // Generic geometries are loaded only when GetOnlyLdcInfos is off.
                        // Otherwise they are left out of the result.
                        if (!repositoryStorage.GetOnlyLdcInfos)
                        {
                            Geometry geo = this.GetGeometry(node.Id, langID, transaction);
                            geoList.Add(geo);
                        }
                    }
                }
            }

            // The list can be empty when the node has no module or geometry sub-nodes, or when all
            // of them were skipped.
            return geoList;
        }
        
        /// <summary>
        /// Holt die GeometryCombi-Komponenten anhand einer Node-Id
        /// </summary>
        /// <param name="nodeID">Node Id</param>
        /// <param name="langID">Language Id</param>
        /// <returns>Liste von GeometryCombi-Komponenten</returns>
        public List<GeometryCombi> GetGeometryCombiList(int nodeID, int langID, bool transaction)
        {
            // Loads every GeometryCombi sub-node of the given node, in the order GetSubNodes
            // returns them.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            List<GeometryCombi> geoCombiList = new List<GeometryCombi>();

            List<Node> nodes = structureRepository.GetSubNodes(nodeID, (int)NodeTypes.GeometryCombi, transaction);
            foreach (Node node in nodes)
            {
                // GetGeometryCombi calls this method again for its own nested combis, so the whole
                // combi tree below nodeID is loaded.
                geoCombiList.Add(this.GetGeometryCombi(node.Id, langID, transaction));
            }

            return geoCombiList;
        }

        /// <summary>
        /// Holt die GeometryCombiOptional-Komponenten anhand einer Node-Id
        /// </summary>
        /// <param name="nodeID">Node Id</param>
        /// <param name="langID">Language Id</param>
        /// <returns>Liste von GeometryCombiOptional-Komponenten</returns>
        public List<GeometryCombiOptional> GetGeometryCombiOptionalList(int nodeID, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            List<GeometryCombiOptional> geoCombiOptList = new List<GeometryCombiOptional>();

            // Each GeometryCombiOpt sub-node is loaded through GetGeometryCombiOptional, which in
            // turn loads its nested combis.
            List<Node> nodes = structureRepository.GetSubNodes(nodeID, (int)NodeTypes.GeometryCombiOpt, transaction);
            foreach (Node node in nodes)
            {
                geoCombiOptList.Add(this.GetGeometryCombiOptional(node.Id, langID, transaction));
            }

            return geoCombiOptList;
        }

        /// <summary>
        /// Holt eine Formengruppe anhand der ID aus der Datenbank.
        /// </summary>
        /// <param name="nodeID">Node-Id</param>
        /// <returns>List<GeometryOptional>-Formengruppe</returns>
        public List<GeometryOptional> GetGeometryOptionalList(int nodeID, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            List<GeometryOptional> geoOptList = new List<GeometryOptional>();

            // Each GeometryOpt sub-node is loaded through GetGeometryOptional, including its
            // geometries.
            List<Node> nodes = structureRepository.GetSubNodes(nodeID, (int)NodeTypes.GeometryOpt, transaction);
            foreach (Node node in nodes)
            {
                geoOptList.Add(this.GetGeometryOptional(node.Id, langID, transaction));
            }

            return geoOptList;
        }

        /// <summary>
        /// Holt den PartName zu einem photometric Geometry Part, der bereits geholt wurde.
        /// Da nur ein Teil vom kompletten Tree geholt wird, muss der Name nachträglich geholt werden!
        /// </summary>
        /// <param name="nodeID">Node des Geometry-Parts</param>
        /// <returns>Übergebenes geometrypart mit PartName</returns>
        public string GetPartName(int nodeID, bool transaction)
        {
            // Returns an empty string when the node has no matching part-name information, so
            // callers cannot tell a missing name from an empty one.
            string partName = string.Empty;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter p1 = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID);
            OleDatabaseCommandParameter p2 = new OleDatabaseCommandParameter("InfoTypeID", OleDbType.Integer, (int)StructureEnums.InfoTypes.InformationDialDefined_PL_partname);

            dbCmpParams.Add(p1);
            dbCmpParams.Add(p2);

            // The Information rows are reached through InformationLink with the node as parent.
            // Only entries that are DialDefined = 1 and have the part-name information type
            // qualify.
            DataTable dt = this.ExecuteDBQuery(@"SELECT Information.[Content]
            FROM Node INNER JOIN (Information INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID) ON Node.ID = InformationLink.ParentID
            WHERE (((Node.ID)=[NodeID:]) AND ((Information.DialDefined)=1) AND ((Information.InformationTypeID)=[InfoTypeID:]));", dbCmpParams, transaction);

            int rows = dt.Rows.Count;
            if (rows > 0)
            {
                // When several part-name entries are linked, the first row returned is used.
                partName = (string)dt.Rows[0]["Content"];
            }

            return partName;
        }

        /// <summary>
        /// Holt GeometryCombiOptional aus der Datenbank.
        /// </summary>
        /// <param name="nodeID">Node-Id</param>
        /// <param name="langID">Language-Id. Achtung: International = -1.</param>
        /// <returns>GeometryCombiOptional-Komponente</returns>
        public GeometryCombiOptional GetGeometryCombiOptional(int nodeID, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // The object is assembled from the node id: information, language-dependent
            // information and nested combis. No files are loaded here.
            GeometryCombiOptional geoCombiOpt = new GeometryCombiOptional();
            geoCombiOpt.ID = nodeID;
            geoCombiOpt.Infos = structureRepository.GetInformationList(nodeID, transaction);
            geoCombiOpt.LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction);
            // Nested combis are loaded recursively through GetGeometryCombiList.
            geoCombiOpt.GeometryCombis = this.GetGeometryCombiList(nodeID, langID, transaction);
            
            return geoCombiOpt;
        }

        /// <summary>
        /// Holt GeometryOptional aus der Datenbank.
        /// </summary>
        /// <param name="nodeID">Node-Id</param>
        /// <param name="langID">Language-Id. Achtung: International = -1.</param>
        /// <returns>GeometryOptional-Komponente</returns>
        public GeometryOptional GetGeometryOptional(int nodeID, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // Builds the group from the node's information lists and its geometries.
            GeometryOptional geoOpt = new GeometryOptional();
            geoOpt.ID = nodeID;
            geoOpt.Infos = structureRepository.GetInformationList(nodeID, transaction);
            geoOpt.LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction);
            // Geometries come from GetGeometryList, so lamps, filters and modules arrive marked
            // LinkOnly and are linked, not re-saved, when the group is saved.
            geoOpt.Geometries = this.GetGeometryList(nodeID, langID, transaction);
            return geoOpt;
        }

        /// <summary>
        /// Holt GeometryCombi aus der Datenbank.
        /// </summary>
        /// <param name="nodeID">Node-Id</param>
        /// <param name="langID">Language-Id. Achtung: International = -1.</param>
        /// <returns>GeometryCombi-Komponente</returns>
        public GeometryCombi GetGeometryCombi(int nodeID, int langID, bool transaction)
        {
            RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // Each part of the combi is loaded with its own query, and nested combis and groups
            // recurse through the list methods.
            GeometryCombi geoCombi = new GeometryCombi();
            geoCombi.ID = nodeID;
            geoCombi.Infos = structureRepository.GetInformationList(nodeID, transaction);
            // Language-dependent information is skipped when GetOnlyLdcInfos is set, leaving
            // LangDepInfos at whatever the new GeometryCombi object starts with.
            if (!repositoryStorage.GetOnlyLdcInfos)
            {
                geoCombi.LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction);
            }
            // Nested combis, geometries, optional combi groups and optional groups are each loaded
            // through their list methods. No files or modifiers are read for a combi here.
            geoCombi.GeometryCombis = this.GetGeometryCombiList(nodeID, langID, transaction);
            geoCombi.Geometries = this.GetGeometryList(nodeID, langID, transaction);
            geoCombi.GeometryCombiOptionals = this.GetGeometryCombiOptionalList(nodeID, langID, transaction);
            geoCombi.GeometryOptionals = this.GetGeometryOptionalList(nodeID, langID, transaction);
            
            return geoCombi;
        }

        /// <summary>
        /// Holt eine Artikelgeometrie anhand der Artikel-Id.
        /// </summary>
        /// <param name="nodeID">Artikel-Id</param>
        /// <returns>Artikelgeometrie</returns>
        public Equipment GetEquipmentGeometry(int nodeID, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            // NodeType and NodeSubType are read back from the node record, so the returned object
            // carries the subtype that SaveGeometry requires.
            Equipment eqGeo = new Equipment();
            eqGeo.NodeType = structureRepository.GetNodeTypeId(nodeID, transaction);
            eqGeo.NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction);
            eqGeo.ID = nodeID;
            eqGeo.GeoData = this.GetGeometryData(nodeID, transaction);
            eqGeo.Infos = structureRepository.GetInformationList(nodeID, transaction);
            eqGeo.LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction);
            eqGeo.Files = fileRepository.GetFileList(nodeID, transaction);
            // ID is set before this call because GetGeometryModificationList reads geo.ID to find
            // the modifier links. It fills ModX, ModY and ModZ on the object directly.
            GetGeometryModificationList(eqGeo, transaction);
            return eqGeo;
        }

        /// <summary>
        /// Holt eine Aktive Geometrie anhand der Node-Id.
        /// </summary>
        /// <param name="nodeID">Node-Id</param>
        /// <returns>Geometry-Komponente</returns>
        public Geometry GetLuminaireCase(int nodeID, int langID, bool transaction)
        {
            RepositoryStorage repositoryStorage = Locator.Resolve<RepositoryStorage>();
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            // Loaded like a plain Geometry. The difference is the TempIdTable entry and the
            // removal of the information item used as luminaire type id.
            Geometry luminaireCase = new Geometry();
            luminaireCase.NodeType = structureRepository.GetNodeTypeId(nodeID, transaction);
            luminaireCase.NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction);
            luminaireCase.ID = nodeID;
            luminaireCase.GeoData = this.GetGeometryData(nodeID, transaction);
            luminaireCase.Infos = structureRepository.GetInformationList(nodeID, transaction);
            luminaireCase.LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction);
            luminaireCase.Files = fileRepository.GetFileList(nodeID, transaction);
            GetGeometryModificationList(luminaireCase, transaction);
            // Linkzeit setzen bzw. zuweisen ducrh zwischenspeichern mit info *noLink=true*
            repositoryStorage.TempIdTable.Add(luminaireCase, null);
            // The search runs backwards so that RemoveAt cannot shift entries that have not been
            // visited. It stops at the first match, so any further matching items stay in Infos.
            if (luminaireCase.Infos.Count > 0)
			{
                // luminaire type id of Luminaire Case = Luminaire Type Info item
                // get luminaire type id and set in TempIdTable, remove extra Info item
				for (int i = (luminaireCase.Infos.Count - 1); i >= 0; i--)
				{
                    if( luminaireCase.Infos[i].DialDefined == 1 && luminaireCase.Infos[i].InformationTypeID == (int)InfoTypes.InformationDialDefined_LB_Lichtstrom)
					{
                        // NumericContent is cast to int, which drops any fraction; a value of 12.0
                        // gives luminaire type id 12. The id replaces the null entered in
                        // TempIdTable, and the item is then removed so it does not appear among
                        // the ordinary information entries.
                        int luminaireTypeId = (int)luminaireCase.Infos[i].NumericContent;
                        repositoryStorage.TempIdTable[luminaireCase] = luminaireTypeId;
                        luminaireCase.Infos.RemoveAt(i);
                        break;
					}
				}
			}
            return luminaireCase;
        }

        /// <summary>
        /// Holt eine Geometrie anhand der Node-Id.
        /// </summary>
        /// <param name="nodeID">Node-Id</param>
        /// <returns>Geometry-Komponente</returns>
        public Geometry GetGeometry(int nodeID, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            // Loads the generic geometry parts: node type and subtype, geometry data, information
            // lists, files and axis modifiers.
            Geometry geo = new Geometry();
            geo.ID = nodeID;
            geo.NodeType = structureRepository.GetNodeTypeId(nodeID, transaction);
            geo.NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction);
            geo.GeoData = this.GetGeometryData(nodeID, transaction);
            geo.Infos = structureRepository.GetInformationList(nodeID, transaction);
            geo.LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction);
            geo.Files = fileRepository.GetFileList(nodeID, transaction);
            // ID has already been set, so the modifier lookup finds the links under this node.
            GetGeometryModificationList(geo, transaction);
            return geo;
        }

        /// <summary>
        /// Holt eine Photometrische Geometrie anhand der Node-Id.
        /// </summary>
        /// <param name="nodeID">Node-Id</param>
        /// <returns>(Photo)Geometry-Komponente</returns>
        public PhotometricGeometry GetPhotometricGeometry(int nodeID, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            LampRepository lampRepository = Locator.Resolve<LampRepository>();
            FileRepository fileRepository = Locator.Resolve<FileRepository>();

            // Loads everything GetGeometry loads, plus the photometry data, the height record and
            // the maintenance factors that SaveGeometry writes for photometric geometries.
            PhotometricGeometry photoGeo = new PhotometricGeometry();
            photoGeo.ID = nodeID;
            photoGeo.NodeType = structureRepository.GetNodeTypeId(nodeID, transaction);
            photoGeo.NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction);
            photoGeo.GeoData = this.GetGeometryData(nodeID, transaction);
            photoGeo.Infos = structureRepository.GetInformationList(nodeID, transaction);
            photoGeo.LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction);
            // The photometry data is read through LampRepository using the geometry's node id.
            photoGeo.PhotoData = lampRepository.GetPhotoData(nodeID, transaction); ;
            photoGeo.Files = fileRepository.GetFileList(nodeID, transaction);
            // CHeights stays null when the node has no height link, and PhotometryMFs is an empty
            // list when it has no factor links. SaveGeometry handles both cases.
            photoGeo.CHeights = this.GetGeometryHeightLEO(nodeID, transaction);
            photoGeo.PhotometryMFs = this.GetPhotometryMFList(nodeID, transaction);
            GetGeometryModificationList(photoGeo, transaction);
            return photoGeo;
        }

        /// <summary>
        /// Holt GeometryHeightLEO Komponente anhand der NodeID
        /// </summary>
        /// <param name="nodeID">Node Id von diesem Typ</param>
        /// <returns>GeometryHeightLEO-Komponente oder null</returns>
        private GeometryHeightLEO GetGeometryHeightLEO(int nodeID, bool transaction)
        {
            // Returns null when no height row is linked to the node.
            GeometryHeightLEO geoHeightLEO = null;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter p2 = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID);
            OleDatabaseCommandParameter p3 = new OleDatabaseCommandParameter("GeoHeightLEO", OleDbType.Integer, (int)TableNames.GeometryHeightLightEmittingObject);

            dbCmpParams.Add(p2);
            dbCmpParams.Add(p3);

            // The height row is found through a Link row whose parent is the node and whose child
            // table id is the height table's. If several are linked, only the first row is used.
            DataTable dt = this.ExecuteDBQuery(@"SELECT GeometryHeightLightEmittingObject.ID, GeometryHeightLightEmittingObject.HeightC0, GeometryHeightLightEmittingObject.HeightC90, GeometryHeightLightEmittingObject.HeightC180, GeometryHeightLightEmittingObject.HeightC270
            FROM Link INNER JOIN GeometryHeightLightEmittingObject ON Link.ChildID = GeometryHeightLightEmittingObject.ID
            WHERE Link.ParentID=[NodeID:] AND Link.ChildTableNameID=[GeoHeightLEO:]", dbCmpParams, transaction);

            int rows = dt.Rows.Count;
            if (rows > 0)
            {
                geoHeightLEO = new GeometryHeightLEO();
                geoHeightLEO.ID = Convert.ToInt32(dt.Rows[0]["ID"]);
                geoHeightLEO.HeightC0 = Convert.ToDouble(dt.Rows[0]["HeightC0"]);
                geoHeightLEO.HeightC90 = Convert.ToDouble(dt.Rows[0]["HeightC90"]);
                geoHeightLEO.HeightC180 = Convert.ToDouble(dt.Rows[0]["HeightC180"]);
                geoHeightLEO.HeightC270 = Convert.ToDouble(dt.Rows[0]["HeightC270"]);
            }
            return geoHeightLEO;
        }

        /// <summary>
        /// Holt PhotometryMF Komponenten anhand der NodeID
        /// </summary>
        /// <param name="nodeID">Node Id von diesem Typ</param>
        /// <returns>Liste von PhotometryMF-Komponenten</returns>
        private List<PhotometryMF> GetPhotometryMFList(int nodeID, bool transaction)
        {
            // Collects the node's maintenance-factor rows in link order. The list is empty, not
            // null, when there are none.
            List<PhotometryMF> photoMFs = new List<PhotometryMF>();

            int parentID = nodeID;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter parentIDparam = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, parentID);
            OleDatabaseCommandParameter tableNameParam = new OleDatabaseCommandParameter("TableNameID", OleDbType.Integer, (int)TableNames.Photometric_Maintenance_Factors_1);

            dbCmpParams.Add(parentIDparam);
            dbCmpParams.Add(tableNameParam);

            // First only the linked child ids are read, then each factor row is fetched separately
            // with GetPhotometryMF.
            DataTable dt = this.ExecuteDBQuery(@"SELECT Link.ChildID
            FROM Link
            WHERE Link.ParentID=[NodeID:] AND Link.ChildTableNameID=[TableNameID:]", dbCmpParams, transaction);

            int rows = dt.Rows.Count;
            for (int i = 0; i < rows; i++)
            {
                int photoMFid = Convert.ToInt32(dt.Rows[i]["ChildID"]);
                PhotometryMF photoMF = this.GetPhotometryMF(photoMFid, transaction);
                // A link whose factor row no longer exists returns null and is skipped, so the
                // list can be shorter than the number of links.
                if (photoMF != null)
                {
                    photoMFs.Add(photoMF);
                }
            }

            return photoMFs;
        }

        /// <summary>
        /// Holt PhotometryMF-Komponente anhand der Node-Id
        /// </summary>
        /// <param name="photoMFID">Node Id von diesem Typ</param>
        /// <returns>PhotometryMF-Komponente oder null</returns>
        private PhotometryMF GetPhotometryMF(int photoMFID, bool transaction)
        {
            // Reads one LightEmittingObjMF row and maps its interval and four dirt-level factors
            // onto a PhotometryMF. The ID is taken from the argument.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter id = new OleDatabaseCommandParameter("ID", OleDbType.Integer, photoMFID);

            dbCmpParams.Add(id);

            DataTable dt = this.ExecuteDBQuery(@"SELECT MaintenanceInterval, MaintenanceFactorVeryClean, MaintenanceFactorClean, MaintenanceFactorNormal, MaintenanceFactorDirty FROM LightEmittingObjMF WHERE ID=[ID:]", dbCmpParams, transaction);

            if (dt.Rows.Count > 0)
            {
                double maintInteval = Convert.ToDouble(dt.Rows[0]["MaintenanceInterval"]);
                double mfVeryClean = Convert.ToDouble(dt.Rows[0]["MaintenanceFactorVeryClean"]);
                double mfClean = Convert.ToDouble(dt.Rows[0]["MaintenanceFactorClean"]);
                double mfNormal = Convert.ToDouble(dt.Rows[0]["MaintenanceFactorNormal"]);
                double mfDirty = Convert.ToDouble(dt.Rows[0]["MaintenanceFactorDirty"]);

                PhotometryMF photoMF = new PhotometryMF();
                photoMF.ID = photoMFID;
                photoMF.MaintenanceInterval = maintInteval;
                photoMF.MFVeryClean = mfVeryClean;
                photoMF.MFClean = mfClean;
                photoMF.MFNormal = mfNormal;
                photoMF.MFDirty = mfDirty;

                return photoMF;
            }
            // null signals a missing row to GetPhotometryMFList, which then leaves the entry out.
            return null;
        }

        /// <summary>
        /// Holt Geometrie-Modifikatoren einer Geometrie mit der NodeID
        /// </summary>
        /// <param name="geo">Geometry Komponente</param>
        public void GetGeometryModificationList(Geometry geo, bool transaction)
        {
            // The modifiers are written onto the geometry passed in; nothing is returned. geo.ID
            // must already hold the node id.
            int nodeID = geo.ID;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter parentIDparam = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID);
            OleDatabaseCommandParameter tableNameParam = new OleDatabaseCommandParameter("TableNameID", OleDbType.Integer, (int)TableNames.GeometryModification);

            dbCmpParams.Add(parentIDparam);
            dbCmpParams.Add(tableNameParam);

            DataTable dt = this.ExecuteDBQuery(@"SELECT Link.ChildID
            FROM Link
            WHERE Link.ParentID=[NodeID:] AND Link.ChildTableNameID=[TableNameID:]", dbCmpParams, transaction);

            int rows = dt.Rows.Count;
            for (int i = 0; i < rows; i++)
            {
                int geoModID = Convert.ToInt32(dt.Rows[i]["ChildID"]);
                GeometryModification geoMod = this.GetGeometryModification(geoModID, transaction);
                if (geoMod != null)
                {
                    // Axis values 1, 2 and 3 map to ModX, ModY and ModZ, and any other value is
                    // ignored. If two linked modifiers share an axis, the one read later replaces
                    // the earlier one. Axes without a link keep whatever the object already had.
                    if (geoMod.Axis == 1)
                    {
                        geo.ModX = geoMod;
                    }
                    if (geoMod.Axis == 2)
                    {
                        geo.ModY = geoMod;
                    }
                    if (geoMod.Axis == 3)
                    {
                        geo.ModZ = geoMod;
                    }
                }
            }
        }

        /// <summary>
        /// Holt die Geometriedaten einer Geometriekomponente aus der Datenbank.
        /// </summary>
        /// <param name="nodeID">Node-Id</param>
        /// <returns>Geometriedaten</returns>
        public GeometryData GetGeometryData(int nodeID, bool transaction)
        {
            // Returns null when the node has no Geometry-type link, which SaveGeometry treats as
            // having no geometry data to save.
            GeometryData geoData = null;

            // The Geometry row is reached from the node through a Link row whose child table id is
            // the Geometry table's. The row ID is selected as GeometryDataID, which goes into
            // geoData.ID.
            string sqlCmd = @"SELECT Geometry.ID AS GeometryDataID, Geometry.GeometryTypeID, Geometry.Shape2DID, Geometry.Shape3DID, Geometry.SizeX, Geometry.SizeY, Geometry.SizeZ, Geometry.Color, Geometry.IncludedInMeasurement, Geometry.Rotatable
            FROM (Node INNER JOIN Link ON (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID) AND (Node.ID = Link.ParentID)) INNER JOIN Geometry ON Link.ChildID = Geometry.ID
            WHERE Node.ID=[NodeID:] AND Link.ChildTableNameID=[GeometryTableName:]";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter NodeID = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID);
            OleDatabaseCommandParameter GeoTableName = new OleDatabaseCommandParameter("GeometryTableName", OleDbType.Integer, (int)TableNames.Geometry);

            dbCmpParams.Add(NodeID);
            dbCmpParams.Add(GeoTableName);

            DataTable dt = this.ExecuteDBQuery(sqlCmd, dbCmpParams, transaction);

            int rows = dt.Rows.Count;
            // Only the first matching row is mapped. The two flags are cast straight to bool,
            // while the numeric columns go through Convert.
            if (rows > 0)
            {
                geoData = new GeometryData();
                geoData.ID = Convert.ToInt32(dt.Rows[0]["GeometryDataID"]);
                geoData.GeometryTypeID = Convert.ToInt32(dt.Rows[0]["GeometryTypeID"]);
                geoData.Shape2D = Convert.ToInt32(dt.Rows[0]["Shape2DID"]);
                geoData.Shape3D = Convert.ToInt32(dt.Rows[0]["Shape3DID"]);
                geoData.SizeX = Convert.ToDouble(dt.Rows[0]["SizeX"]);
                geoData.SizeY = Convert.ToDouble(dt.Rows[0]["SizeY"]);
                geoData.SizeZ = Convert.ToDouble(dt.Rows[0]["SizeZ"]);
                geoData.Color = Convert.ToInt32(dt.Rows[0]["Color"]);
                geoData.IncludedInMeasurement = (bool)dt.Rows[0]["IncludedInMeasurement"];
                geoData.Rotatable = (bool)dt.Rows[0]["Rotatable"];
            }

            return geoData;
        }

        /// <summary>
        /// Holt den Shape 3D Namen anhand der ShapeID und LangID
        /// </summary>
        /// <param name="shapeID">Shape-Id</param>
        /// <param name="langID">Language-Id</param>
        /// <returns>Shape 3D Name oder leerer String</returns>
        public string GetShape3DName(int shapeID, int langID, bool transaction)
        {
            // Returns an empty string when there is no label for this shape in the requested
            // language. No other language is tried.
            string shapeName = string.Empty;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter p1 = new OleDatabaseCommandParameter("ShapeID", OleDbType.Integer, shapeID);
            OleDatabaseCommandParameter p2 = new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID);

            dbCmpParams.Add(p1);
            dbCmpParams.Add(p2);

            // Both the shape id and the language must match, because Shape3D holds one row per
            // shape and language.
            DataTable dt = this.ExecuteDBQuery("SELECT Label FROM Shape3D WHERE ID=[ShapeID:] AND LanguageID=[LangID:] ", dbCmpParams, transaction);

            int rows = dt.Rows.Count;
            if (rows > 0)
            {
                shapeName = (string)dt.Rows[0]["Label"];
            }

            return shapeName;
        }

        /// <summary>
        /// Gibt eine Liste von allen Shapes in der LuminairTypeInformation Tabelle im Objekt Item
        /// </summary>
        /// <param name="langID">LanguageID</param>
        /// <returns>Liste von Shapes im Objekt Item</returns>
        public List<Item> GetShapeList(int langID, bool transaction)
        {
            // Produces one Item per Shape3D row in the given language, pairing the shape id with
            // its label.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter p1 = new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID);

            dbCmpParams.Add(p1);

            // ORDER BY ID makes the list come back in ascending shape id order. A language without
            // labels gives an empty list.
            DataTable dt = this.ExecuteDBQuery(@"SELECT ID, Label FROM Shape3D WHERE LanguageID=[LangID:] ORDER BY ID", dbCmpParams, transaction);

            List<Item> shapeList = new List<Item>();

            int rows = dt.Rows.Count;
            for (int i = 0; i < rows; i++)
            {
                int shapeID = Convert.ToInt32(dt.Rows[i]["ID"]);
                string shape3DName = (string)dt.Rows[i]["Label"];

                Item item = new Item(shapeID, shape3DName);
                shapeList.Add(item);
            }

            return shapeList;
        }

        /// <summary>
        /// Liefert die ID der Geometrie sowie für das Photometrie File als Tuple<int, int> 
        /// </summary>
        /// <param name="transaction">Innerhalb einer Transaktion ausführen</param>
        /// <returns>Paare aus Geometrie-Id und Photometrie-File-Node-Id</returns>
        public IEnumerable<Tuple<int,int>> GetAbsoluteGeometryPhotometryIDs(bool transaction)
        {
            // Returns a materialised list of pairs: the first value is the PhotometricGeometryID
            // column and the second the PhotometricFileNodeID column.
            IEnumerable<Tuple<int,int>> result;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> dbCmpParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            // Starting from LampData rows with IsAbsolutePhotometry = 1, the query goes through
            // Link to the owning node, up two NodeLink levels (Node, then Node_1), down to Node_2
            // and then to Node_3. Each level is filtered by fixed type and subtype ids. It takes
            // no parameters, so the collection stays empty.
            DataTable dt = this.ExecuteDBQuery("SELECT Node_2.ID AS PhotometricGeometryID, Node_3.ID AS PhotometricFileNodeID FROM ((((((((LampData INNER JOIN Link ON LampData.ID = Link.ChildID) INNER JOIN NodeLink ON Link.ParentID = NodeLink.ChildID) INNER JOIN Node ON NodeLink.ParentID = Node.ID) INNER JOIN NodeLink AS NodeLink_1 ON Node.ID = NodeLink_1.ChildID) INNER JOIN Node AS Node_1 ON NodeLink_1.ParentID = Node_1.ID) INNER JOIN NodeLink AS NodeLink_2 ON Node_1.ID = NodeLink_2.ParentID) INNER JOIN Node AS Node_2 ON NodeLink_2.ChildID = Node_2.ID) INNER JOIN NodeLink AS NodeLink_3 ON Node_2.ID = NodeLink_3.ParentID) INNER JOIN Node AS Node_3 ON NodeLink_3.ChildID = Node_3.ID WHERE (((LampData.IsAbsolutePhotometry)=1) AND ((Link.ChildTableNameID)=12) AND ((Node.NodeTypeID)=2) AND ((Node_1.NodeTypeID)=2) AND ((Node_2.NodeTypeID)=1) AND ((Node_2.NodeSubTypeID)=3) AND ((Node_3.NodeTypeID)=5) AND ((Node_3.NodeSubTypeID)=3));", dbCmpParams, transaction);

            if (dt.Rows.Count > 0)
            {
                // Both columns are cast directly with (int), so they must come back as 32-bit
                // integers. Each row becomes a Tuple, and ToList runs the projection at once, so
                // the result no longer depends on the DataTable.
                result = dt.Rows.Cast<DataRow>().Select(row => new Tuple<int, int>((int)row[0], (int)row[1])).ToList();
            }
            else
            {
                result = Enumerable.Empty<Tuple<int, int>>();
            }

            return result;
        }
    }
}
