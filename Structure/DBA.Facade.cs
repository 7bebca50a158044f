/*
 * Opens a catalogue database through one DBI instance and hands each call on to a repository taken
 * from a locator. The constructor registers one factory per repository, and every factory captures
 * the same _dbi. The storage repository is the one most members reach: it carries the connection,
 * transactions, plain SQL and the caches that the caching properties read and write. A static list
 * of weak references to live instances lets the static FileCacheLimit setter push a new limit into
 * every live instance's file content cache. CopyRegionsFromTemplate is the only member that
 * combines several repository calls rather than forwarding one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Dial.Data.OleDatabases;
using Structure.Repositories;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// Database access: the one entry point to a catalogue database. Every call is handed to the
    /// repository that holds its logic; all repositories of one DBA share one database interface.
    /// </summary>
    public class DBA
    {
        /// <summary>
        /// Result of a node check in the database (flags).
        /// </summary>
        [Flags]
        public enum NodeResult
        {
            /// <summary>
            /// Each value is its own bit, so one check can report several findings at once. For
            /// example, NodeNotFound | NodeMarkedDeleted gives 2 + 8 = 10, and each finding can
            /// still be tested with HasFlag. Success is 1, not 0, so a combined result is never
            /// zero.
            /// </summary>
            Success = 1,
            NodeNotFound = 2,
            NodeIDNotUnique = 4,
            NodeMarkedDeleted = 8,
            NodeTypeMismatch = 16,
            NodeTypeNull = 32,
            NodeSubTypeMismatch = 64,
            NodeSubTypeNull = 128,
            ArticleStatusMissing = 256,
            ArticleStatusNull = 512
        }

        /// <summary>
        /// Which cached object leaves the cache first when it is full.
        /// </summary>
        public enum CacheStrategy
        {
            LRU,
            LFU,
            FIFO,
            Random,
            Absolute
        }

        /// <summary>
        /// Oldest database structure this library works with.
        /// </summary>
        public static string MinRequiredDBStructure
        {
            get { return "3.9.0.0"; }
        }

        /// <summary>
        /// Static, so the value is shared by every DBA. The storage factory reads it when it builds
        /// a FileContentCache, and the FileCacheLimit setter also writes it into the caches of live
        /// instances.
        /// </summary>
        private static long _fileCacheLimit = -1;
        /// <summary>
        /// Holds weak references, so registering an instance does not keep it from being collected.
        /// The list is locked on itself both when it is pruned and added to, and when the
        /// FileCacheLimit setter walks it.
        /// </summary>
        private static readonly List<WeakReference> Instances = new List<WeakReference>();

        /// <summary>
        /// One DBI per DBA, handed to every repository factory below, so all repositories work on
        /// the same database interface and its connection state.
        /// </summary>
        private readonly DBI.DBI _dbi;
        private readonly RepositoryLocator _locator;
        private readonly string _pathToDatabaseFile;

        /// <summary>
        /// Chains to the full constructor with useFileContentCache set to true, so file contents
        /// are cached unless a caller asks otherwise.
        /// </summary>
        public DBA(string pathToDatabaseFile)
            : this(pathToDatabaseFile, true)
        {
        }

        /// <summary>
        /// Opens the access to a catalogue database.
        /// </summary>
        /// <param name="pathToDatabaseFile">the catalogue file</param>
        /// <param name="useFileContentCache">false: file contents are read from the database each time (the database tools)</param>
        public DBA(string pathToDatabaseFile, bool useFileContentCache)
        {
            _pathToDatabaseFile = pathToDatabaseFile;
            // The DBI is created from the same path that is stored above and given to the storage
            // factory as DbPath.
            _dbi = new DBI.DBI(pathToDatabaseFile);
            _locator = new RepositoryLocator();
            // The storage factory copies the static _fileCacheLimit at the moment it runs. A limit
            // changed later reaches this cache only through the FileCacheLimit setter.
            // DeactivateFileCache is the inverse of the constructor flag, and article objects and
            // other objects get separate caches.
            _locator.Register(() => new RepositoryStorage(_dbi)
            {
                DbPath = pathToDatabaseFile,
                FileContentCache = new ContentCache { Limit = _fileCacheLimit },
                DeactivateFileCache = !useFileContentCache,
                ObjectCache = new ObjectCache(),
                ArticleCache = new ObjectCache(),
                ObjectCacheStats = new long[2],
                ArticleCacheStats = new long[2]
            });
            // Each remaining repository is registered as a factory over the shared _dbi. Nothing
            // is built here; a repository is produced only when Resolve asks for it.
            _locator.Register(() => new StructureRepository(_dbi));
            _locator.Register(() => new ArticleRepository(_dbi));
            _locator.Register(() => new FileRepository(_dbi));
            _locator.Register(() => new LampRepository(_dbi));
            _locator.Register(() => new GeometryRepository(_dbi));
            _locator.Register(() => new MountingRepository(_dbi));
            _locator.Register(() => new GroupRepository(_dbi));
            _locator.Register(() => new DesignCategoryRepository(_dbi));
            _locator.Register(() => new SpectrumRepository(_dbi));
            _locator.Register(() => new FilterRepository(_dbi));
            _locator.Register(() => new ModuleRepository(_dbi));
            _locator.Register(() => new PhotometryRepository(_dbi));
            _locator.Register(() => new AccessoryRepository(_dbi));
            _locator.Register(() => new AttributeRepository(_dbi));
            _locator.Register(() => new TemplateRepository(_dbi));
            _locator.Register(() => new HierarchyRepository(_dbi));
            _locator.Register(() => new LumSearchRepository(_dbi));
            _locator.Register(() => new ManufacturerInfoRepository(_dbi));
            _locator.Register(() => new DatabaseRepository(_dbi));
            _locator.Register(() => new DatabaseLabelRepository(_dbi));
            _locator.Register(() => new CountryRepository(_dbi, false));
            _locator.Register(() => new RegionRepository(_dbi, false));
            lock (Instances)
            {
                // Collected instances are pruned before the new one is added. Without this step
                // the list would keep one dead entry for every DBA ever constructed.
                Instances.RemoveAll(instance => !instance.IsAlive);
                Instances.Add(new WeakReference(this));
            }
        }

        /// <summary>
        /// Resolves through the locator on each access; every connection, transaction, SQL and
        /// cache member of the facade goes through this property.
        /// </summary>
        private RepositoryStorage Storage
        {
            get { return _locator.Resolve<RepositoryStorage>(); }
        }

        private StructureRepository StructureRepo
        {
            get { return _locator.Resolve<StructureRepository>(); }
        }

        #region Connection, transactions, SQL

        public static DatabaseTypes DBMSType
        {
            // Static and read from DataRepository rather than from this instance's _dbi, so every
            // DBA reports the same value.
            get { return DataRepository.DBMSType; }
        }

        public ConnectionState State
        {
            // Read straight from the shared DBI rather than through the storage repository.
            get { return _dbi.State; }
        }

        public string PathToDatabaseFile
        {
            get { return _pathToDatabaseFile; }
        }

        public OleDbConnection OleDbConnection
        {
            get { return Storage.OleDbConnection; }
        }

        public void OpenDBConnection()
        {
            Storage.OpenDBConnection();
        }

        public void CloseDBConnection()
        {
            Storage.CloseDBConnection();
        }

        public void BeginTransaction()
        {
            Storage.BeginTransaction();
        }

        public void EndTransaction()
        {
            Storage.EndTransaction();
        }

        public void RollBackTransaction()
        {
            Storage.RollBackTransaction();
        }

        /// <summary>
        /// With no parameters and transaction false by default, the query runs unparameterized and
        /// outside the transaction flag. The storage repository decides what the flag does.
        /// </summary>
        public DataTable ExecuteDBQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = null, bool transaction = false)
        {
            return Storage.ExecuteDBQuery(sqlQuery, parameters, transaction);
        }

        public int ExecuteDBNonQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = null, bool transaction = false)
        {
            return Storage.ExecuteDBNonQuery(sqlQuery, parameters, transaction);
        }

        #endregion

        #region Caching

        /// <summary>
        /// The cache properties below are pure pass-throughs: the Article* properties act on the
        /// storage's ArticleCache, and the Item* properties act on its ObjectCache.
        /// </summary>
        public bool UseCatalogueCache
        {
            get { return Storage.UseCatalogueCache; }
            set { Storage.UseCatalogueCache = value; }
        }

        public long ArticleCacheLimit
        {
            get { return Storage.ArticleCache.Limit; }
            set { Storage.ArticleCache.Limit = value; }
        }

        public CacheStrategy ArticleCacheStrategy
        {
            get { return Storage.ArticleCache.CacheStrategy; }
            set { Storage.ArticleCache.CacheStrategy = value; }
        }

        public long ItemCacheLimit
        {
            get { return Storage.ObjectCache.Limit; }
            set { Storage.ObjectCache.Limit = value; }
        }

        public CacheStrategy ItemCacheStrategy
        {
            get { return Storage.ObjectCache.CacheStrategy; }
            set { Storage.ObjectCache.CacheStrategy = value; }
        }

        /// <summary>
        /// Size limit (bytes) of the file content caches of all database accesses.
        /// </summary>
        public static long FileCacheLimit
        {
            get { return _fileCacheLimit; }
            set
            {
                // The field is stored before the live instances are updated, so a DBA whose
                // storage is built later also takes the new value.
                _fileCacheLimit = value;
                lock (Instances)
                {
                    // Targets of collected instances come back null and are dropped by
                    // OfType<DBA>. For example, with two live instances and one collected, setting
                    // the limit to 1000 updates two caches.
                    foreach (var instance in Instances.Select(reference => reference.Target).OfType<DBA>())
                        instance.Storage.FileContentCache.Limit = value;
                }
            }
        }

        #endregion

        #region Articles

        public Article GetLuminaireUsingFileCache(int articleNodeId, int langId)
        {
            return _locator.Resolve<ArticleRepository>().GetLuminaireUsingFileCache(articleNodeId, langId);
        }

        public Article GetIncompleteLuminaire(int articleNodeId, int langId)
        {
            return _locator.Resolve<ArticleRepository>().GetIncompleteLuminaire(articleNodeId, langId);
        }

        public DataTable GetLuminaireTable(bool transaction)
        {
            return _locator.Resolve<ArticleRepository>().GetLuminaireTable(transaction);
        }

        public DataTable GetLuminaireTableWithoutStatus(ArticleStatus articleStatus, bool transaction)
        {
            return _locator.Resolve<ArticleRepository>().GetLuminaireTableWithoutStatus(articleStatus, transaction);
        }

        public int SaveSimpleLuminaire(Article luminaire, bool newNode)
        {
            return _locator.Resolve<ArticleRepository>().SaveSimpleLuminaire(luminaire, newNode);
        }

        public LoggingEvent SetMissingArticleUpdateGuids(out string exceptionMessage)
        {
            return _locator.Resolve<ArticleRepository>().SetMissingArticleUpdateGuids(out exceptionMessage);
        }

        #endregion

        #region Files

        public File GetFile(int fileNodeId, bool usingCache, bool transaction)
        {
            return _locator.Resolve<FileRepository>().GetFile(fileNodeId, usingCache, transaction);
        }

        public int SaveFile(File file, bool transaction)
        {
            return _locator.Resolve<FileRepository>().SaveFile(file, transaction);
        }

        public int SaveFileWithoutNode(File file, bool update, bool transaction)
        {
            return _locator.Resolve<FileRepository>().SaveFileWithoutNode(file, update, transaction);
        }

        #endregion

        #region Nodes, links, informations, logging

        public void CreateLink(int parentId, TableNames parentTable, int childId, TableNames childTable)
        {
            StructureRepo.CreateLink(parentId, parentTable, childId, childTable);
        }

        public void CreateLink(int parentId, TableNames parentTable, int childId, TableNames childTable, int sortNo)
        {
            StructureRepo.CreateLink(parentId, parentTable, childId, childTable, sortNo);
        }

        public void CreateLink(int parentId, TableNames parentTable, int childId, TableNames childTable, int sortNo, bool transaction)
        {
            StructureRepo.CreateLink(parentId, parentTable, childId, childTable, sortNo, transaction);
        }

        public void DeleteLink(int parentId, int childId, TableNames childTable, bool transaction)
        {
            StructureRepo.DeleteLink(parentId, childId, childTable, transaction);
        }

        public void DeleteLink(int parentId, TableNames parentTable, int childId, TableNames childTable, bool transaction)
        {
            StructureRepo.DeleteLink(parentId, parentTable, childId, childTable, transaction);
        }

        public void DeleteLinks(int parentId, bool transaction)
        {
            StructureRepo.DeleteLinks(parentId, transaction);
        }

        public int CreateNewNode(int nodeType, int nodeSubType, string label, bool transaction)
        {
            return StructureRepo.CreateNewNode(nodeType, nodeSubType, label, transaction);
        }

        public int GetNextFreeID(string table)
        {
            return StructureRepo.GetNextFreeId(table);
        }

        public int GetNextFreeID(string table, bool transaction)
        {
            return StructureRepo.GetNextFreeId(table, transaction);
        }

        public int GetNextFreeID(string table, string idField, bool transaction)
        {
            return StructureRepo.GetNextFreeId(table, idField, transaction);
        }

        public int GetNoNodesByType(NodeTypes nodeType, bool transaction)
        {
            return StructureRepo.GetNoNodesByType(nodeType, transaction);
        }

        public List<Node> GetParentNodes(int childNodeId, bool transaction)
        {
            // The untyped overload passes -1 for both filter arguments; the typed overload below
            // passes the enum's int value as the first filter and -1 as the second.
            return StructureRepo.GetParentNodes(childNodeId, -1, -1, transaction);
        }

        public List<Node> GetParentNodes(int childNodeId, NodeTypes nodeType, bool transaction)
        {
            return StructureRepo.GetParentNodes(childNodeId, (int)nodeType, -1, transaction);
        }

        public List<Node> GetSubNodes(int parentNodeId, bool transaction)
        {
            return StructureRepo.GetSubNodes(parentNodeId, transaction);
        }

        public List<Node> GetTopNodes(int nodeId, bool transaction)
        {
            return StructureRepo.GetTopNodes(nodeId, transaction);
        }

        public bool SaveInformation(Information info)
        {
            return StructureRepo.SaveInformation(info);
        }

        public void AddLoggingInformation(LoggingEvent logEvent, string toolVersion, string manufacturer, string description, bool transaction)
        {
            StructureRepo.AddLoggingInformation(logEvent, toolVersion, manufacturer, description, transaction);
        }

        public bool ImportEnums()
        {
            return StructureRepo.ImportEnums();
        }

        #endregion

        #region Language dependent informations, design categories

        public LanguageDependentInformation GetLanguageDependentInformation(int ldiId, int langId, bool transaction)
        {
            return StructureRepo.GetLanguageDependentInformation(ldiId, langId, transaction);
        }

        public bool SaveLanguageDependentInformation(LanguageDependentInformation info)
        {
            return StructureRepo.SaveLanguageDependentInformation(info);
        }

        public bool UpdateLanguageDependentInfo(LanguageDependentInformation info, bool transaction)
        {
            return StructureRepo.UpdateLanguageDependentInfo(info, transaction);
        }

        public bool GetSearchCriterion(string criterionName, string criterionValue, int langId, bool transaction, out DesignCategory category)
        {
            return _locator.Resolve<DesignCategoryRepository>().GetSearchCriterion(criterionName, criterionValue, langId, transaction, out category);
        }

        public DesignCategory GetDesignCategory(int nodeId, int langId, bool transaction)
        {
            return _locator.Resolve<DesignCategoryRepository>().GetDesignCategory(nodeId, langId, transaction);
        }

        public List<DesignCategory> GetDesignCategoryList(int nodeId, int langId, bool transaction)
        {
            return _locator.Resolve<DesignCategoryRepository>().GetDesignCategoryList(nodeId, langId, transaction);
        }

        #endregion

        #region Lamps

        public DataTable GetLampList(int langId, bool transaction, bool includeFakeLamps = false)
        {
            return _locator.Resolve<LampRepository>().GetLampList(langId, transaction, includeFakeLamps);
        }

        public List<LanguageDependentInformation> GetLampTypeList(int langId, bool transaction)
        {
            return _locator.Resolve<LampRepository>().GetLampTypeList(langId, transaction);
        }

        public LampGeometry GetLampUsingFileCache(int nodeId, int langId = 0, bool transaction = false)
        {
            return _locator.Resolve<LampRepository>().GetLampUsingFileCache(nodeId, langId, transaction);
        }

        public int SaveLamp(LampGeometry lamp, bool newNode)
        {
            return _locator.Resolve<LampRepository>().SaveLamp(lamp, newNode);
        }

        public bool DeleteLamp(int nodeId, bool removeLinks, bool transaction)
        {
            return _locator.Resolve<LampRepository>().DeleteLamp(nodeId, removeLinks, transaction);
        }

        public List<int> SearchLampNodes(int nodeId)
        {
            // The second argument is always false from this facade; callers cannot choose it.
            return _locator.Resolve<LampRepository>().SearchLampNodes(nodeId, false);
        }

        public IList<LampGeometry> GetEquipmentLamps(int equipmentId, bool transaction)
        {
            return _locator.Resolve<LampRepository>().GetEquipmentLamps(equipmentId, transaction);
        }

        #endregion

        #region Geometry, mounting

        public Equipment GetEquipmentGeometry(int nodeId, int langId, bool transaction)
        {
            return _locator.Resolve<GeometryRepository>().GetEquipmentGeometry(nodeId, langId, transaction);
        }

        public int SaveGeometryCombiOptional(GeometryCombiOptional geoCombiOpt, bool transaction)
        {
            return _locator.Resolve<GeometryRepository>().SaveGeometryCombiOptional(geoCombiOpt, transaction);
        }

        public string GetMountingTypeName(int mountingType, int dialDefined, int langId, bool transaction)
        {
            return _locator.Resolve<MountingRepository>().GetMountingTypeName(mountingType, dialDefined, langId, transaction);
        }

        #endregion

        #region Regions, countries

        public IEnumerable<Country> GetAllCountries(bool transaction)
        {
            return _locator.Resolve<CountryRepository>().GetAll(transaction);
        }

        public void SaveCountry(Country country, bool transaction)
        {
            _locator.Resolve<CountryRepository>().Upsert(country, transaction);
        }

        public IEnumerable<Region> GetTemplateRegions(bool transaction)
        {
            return _locator.Resolve<RegionRepository>().GetTemplates(transaction);
        }

        public void SaveRegion(Region region, bool transaction)
        {
            _locator.Resolve<RegionRepository>().Upsert(region, transaction);
        }

        /// <summary>
        /// Makes the regions of this database from its region templates: every template becomes a region
        /// with the same countries and names, gathered under one regionalization node.
        /// </summary>
        public void CopyRegionsFromTemplate(bool transaction)
        {
            var regionRepository = _locator.Resolve<RegionRepository>();
            // ToList reads every template before the first node is written, so the writes below
            // never run while the template read is still in progress.
            var templates = regionRepository.GetTemplates(transaction).ToList();
            // The regionalization node is created with subtype 0 and an empty label. It is linked
            // under the pool top node with sort number 0, even when there are no templates, in
            // which case it stays without children.
            int regionalizationId = StructureRepo.CreateNewNode((int)NodeTypes.Regionalization, 0, string.Empty, transaction);
            StructureRepo.CreateLink(TopNode.Pool, TableNames.Node, regionalizationId, TableNames.Node, 0, transaction);
            // Starts at 0 and is incremented after each use, so three templates get links with
            // sort numbers 0, 1 and 2, in the order GetTemplates returned them.
            int sortNo = 0;
            foreach (var region in templates)
            {
                // The template objects are changed in place: their ID, node type, subtype and the
                // IDs of all their infos and language dependent infos are overwritten. The list
                // must therefore not be used as templates again after this loop.
                region.ID = -1;
                region.NodeType = (int)NodeTypes.Region;
                region.NodeSubType = 0;
                foreach (var info in region.Infos)
                    info.ID = -1;
                foreach (var langDepInfo in region.LangDepInfos)
                    langDepInfo.ID = -1;
                // Upsert returns the ID of the stored region, and that ID becomes the child of the
                // regionalization node. The same transaction flag is passed to every write of this
                // method.
                int regionId = regionRepository.Upsert(region, transaction);
                StructureRepo.CreateLink(regionalizationId, TableNames.Node, regionId, TableNames.Node, sortNo++, transaction);
            }
        }

        #endregion

        #region Manufacturer, database status

        public List<ManufacturerInfo> GetManufacturerInfoList(bool transaction)
        {
            return _locator.Resolve<ManufacturerInfoRepository>().GetManufacturerInfoList(transaction);
        }

        public string GetDatabaseStatus(string property, bool transaction)
        {
            // Reads a single status value by property name through the database repository;
            // SetDataBaseStatus below writes by the same kind of name.
            return _locator.Resolve<DatabaseRepository>().GetDatabaseStatus(property, transaction);
        }

        public void SetDataBaseStatus(string property, string value, bool transaction)
        {
            _locator.Resolve<DatabaseRepository>().SetDataBaseStatus(property, value, transaction);
        }

        #endregion
    }
}
