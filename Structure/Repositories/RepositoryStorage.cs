using System;
using System.Collections.Generic;
using Dial.Data.OleDatabases;

namespace Structure.Repositories
{
	/// <summary>
	/// The base repository for all other repositories
	/// </summary>
	internal class RepositoryStorage :
		DataRepository
	{
		/// <summary>
		/// Constructor for the RepositoryStorage class.
		/// </summary>
		/// <param name="dbi">the database the repository is working on</param>
		public RepositoryStorage (DBI.DBI dbi) : base (dbi)
		{
			// TempIdTable is the only member created here, so it is non-null after construction
			// unless replaced. The caches and stats arrays stay null until assigned. Keys are
			// compared with Geometry's Equals and GetHashCode.
			this.TempIdTable = new Dictionary<Geometry, object> ();
		}

		/// <summary>
		/// Table to keep references between new (temporary) Ids on the Geometry objects and the conflicting Entities on the database
		/// </summary>
		public Dictionary<Geometry, object> TempIdTable { get; set; }

		/// <summary>
		/// Optional cache for algorithm result files. Loads full file content in one step for maximum performance, saves all files before closing
		/// a database.
		/// </summary>
		public ContentCache FileContentCache { get; set; }
		
		/// <summary>
		/// Switch to deactivate the file cache (e.g. to save memory)
		/// </summary>		
		public bool DeactivateFileCache { get; set; }

		/// <summary>
		/// Switch for building a search table
		/// </summary>
		public bool ForSearchTableBuilderOnly { get; set; }

		/// <summary>
		/// Switch for the uld usage list
		/// </summary>
		public bool ForUldUsageOnly { get; set; }

		/// <summary>
		/// Switch for building a search table for groups
		/// </summary>
		public bool WithoutGroups { get; set; }

		/// <summary>
		/// Switch which enables an ArchitectureRepository to use a file content cache
		/// </summary>
		public bool UseFileContentCache { get; set; }

		/// <summary>
		/// Switch which enables an ArchitectureRepository to use a catalogue cache
		/// </summary>
		public bool UseCatalogueCache { get; set; }


		/// <summary>
		/// Object Cache for all objects in the scene tree; must be reset manually by calling dbIObject.MarkForDelete&lt;T&gt;() when an object is deleted (directly or as part of another delete operation)
		/// </summary>
		public ObjectCache ObjectCache { get; set; }


		/// <summary>
		/// Article Cache for all objects in the catalogue tree; must be reset manually by calling dbIObject.MarkForDelete&lt;T&gt;() when an object is deleted (directly or as part of another delete operation)
		/// </summary>
		public ObjectCache ArticleCache { get; set; }

		/// <summary>
		/// Statistics object for Cache performance logging
		/// </summary>
		public long[] ObjectCacheStats { get; set; }

		/// <summary>
		/// Statistics object for Cache performance logging
		/// </summary>
		public long[] ArticleCacheStats { get; set; }

		/// <summary>
		/// Path for Catalogue Cache's temporary Query Results
		/// </summary>
		public string DbPath { get; set; }

		/// <summary>
		/// Switch for reading LDCInfos without all other information (especially the file content); for performance improvements
		/// </summary>
		public bool GetOnlyLdcInfos { get; set; }

		/// <summary>
		/// Switch to read data base entries without their File's LDI-Content
		/// </summary>
		public bool LoadFileContentWithoutLdi { get; set; }

		/// <summary>
		/// Error-Event on a database transaction
		/// </summary>
		/// <param name="args"></param>
		public void OnOperationFailed (DBAEventArgs args)
		{
		}
	}



}
