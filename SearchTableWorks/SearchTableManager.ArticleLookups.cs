/*
 * Builds search-table entries for an article's light-emitting objects (LEOs) and reads attribute
 * values and texts through _oleDatabaseAccess. WriteLorEntry and WriteLdcEntry each choose a
 * photometry source for one LEO: either the light emitting surface's own LDC or photometry from
 * the lamp equipment that may override it. They then add one SearchTableEntry per language to a
 * caller-owned list, skip entries the list already contains, and throw when no source is found.
 * The attribute helpers first resolve a replication ID to an attribute ID and treat 0 as "not
 * found". GetArticleLightSourceNames collects per-language name entries from modules or lamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dial.Data.OleDatabases;
using Dial.IO;
using Structure;
using StructureEnums;
using Dial.PhotometrySuite.Import;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using Dial.PhotometrySuite.Core;
using SearchTableWorksEnums;
using File = Structure.File;


namespace SearchTableWorks
{
	public partial class SearchTableManager : IDisposable
	{
		/// <summary>
		/// The surface's own LDC is tried first here, and the override equipment only as a
		/// fallback. WriteLdcEntry tries the two sources in the opposite order. Duplicate checks
		/// rely on SearchTableEntry equality through List.Contains.
		/// </summary>
		private void WriteLorEntry(LEO leo, int articleId, IEnumerable<int> langIds, ProductParts productPart, SearchCategories searchCategorie, List<SearchTableEntry> entries, DBA dba)
		{
			var lorSaved = false;
			SearchTableEntry newEntry;

			if (leo.LightEmittingSurface != null && leo.LightEmittingSurface.LDC != null)
			{
				var value = GetLor(leo.LightEmittingSurface.LDC, dba);
				foreach (var langId in langIds)
				{
					newEntry = new SearchTableEntry(articleId, langId, productPart, searchCategorie, value, leo.LightEmittingSurface.ID);
					if (!entries.Contains(newEntry))
						entries.Add(newEntry);
				}
				lorSaved = true;
			}

			if (!lorSaved)
			{
				if (leo.LightEmittingSurface != null && leo.LightEmittingSurface.LampCanOverridePhotometry)
				{
					Equipment LEOEquipment = null;
					if (leo.LampDataOptionals != null)
					{
						// Sorting reorders the LEO's own list in place, so later readers of
						// LampDataOptionals also see the sorted order.
						leo.LampDataOptionals.Sort();
						if (leo.LampDataOptionals.Count > 0)
							LEOEquipment = leo.LampDataOptionals[0].Equip;
					}
					// When LampData is present, its equipment replaces any equipment taken from
					// the optionals.
					if (leo.LampData != null) 
						LEOEquipment = leo.LampData.Equip;

					if (LEOEquipment != null && LEOEquipment.LampCanOverridePhotometry && LEOEquipment.PhotometryFile != null)
					{
						var value = GetLor(LEOEquipment.PhotometryFile, dba);
						foreach (var langId in langIds)
						{
							newEntry = new SearchTableEntry(articleId, langId, productPart, searchCategorie, value, LEOEquipment.ID);
							if (!entries.Contains(newEntry))
								entries.Add(newEntry);
						}
						lorSaved = true;
					}
				}
				// Reached only when the surface has no LDC and no overriding equipment with a
				// photometry file was found.
				if(!lorSaved)
					throw new Exception("No LDC found.");
			}
		}
		/// <summary>
		/// Only the ID of the given file is used. Its binary content is fetched again from dba and
		/// parsed in memory, and the parser's light output ratio is returned.
		/// </summary>
		private double GetLor(File file, DBA dba)
		{
			// get the ldc file
			var ldcFile = dba.GetFile(file.ID, true, false);
			var parser = new PhotometryParser(LorReturnMode.FromPhotometry);
			var encFileStreamed = new MemoryStream(ldcFile.BinaryContent);
			var mPartial = parser.Parse(encFileStreamed, false);

			return mPartial.LightOutputRatio;
		}
		/// <summary>
		/// The stored value is the photometry file ID, not a parsed number. Override sources are
		/// tried only when the surface allows lamp override, in this order: equipment file,
		/// LampData lamp file, module files, first optional lamp file. The surface LDC is the last
		/// resort.
		/// </summary>
		private void WriteLdcEntry(LEO leo, int articleId, IEnumerable<int> langIds, ProductParts productPart, SearchCategories searchCategorie, List<SearchTableEntry> entries)
		{
			var ldcSaved = false;
			SearchTableEntry newEntry;

			if (leo.LightEmittingSurface != null && leo.LightEmittingSurface.LampCanOverridePhotometry)
			{
				Equipment LEOEquipment = null;
				if (leo.LampDataOptionals != null)
				{
					leo.LampDataOptionals.Sort();
					if (leo.LampDataOptionals.Count > 0)
						LEOEquipment = leo.LampDataOptionals[0].Equip;
				}
				if(leo.LampData!=null)
					LEOEquipment = leo.LampData.Equip;

				if (LEOEquipment != null && LEOEquipment.LampCanOverridePhotometry && LEOEquipment.PhotometryFile != null)
				{
					var value = LEOEquipment.PhotometryFile.ID;
					foreach (var langId in langIds)
					{
						newEntry = new SearchTableEntry(articleId, langId, productPart, searchCategorie, value, LEOEquipment.ID);
						if (!entries.Contains(newEntry))
							entries.Add(newEntry);
					}
					ldcSaved = true;
				}
				if (!ldcSaved && leo.LampData != null && leo.LampData.Equip.LampCanOverridePhotometry && leo.LampData.Lamp != null && leo.LampData.Lamp.PhotometryFile != null)
				{
					var value = leo.LampData.Lamp.PhotometryFile.ID;
					foreach (var langId in langIds)
					{
						newEntry = new SearchTableEntry(articleId, langId, productPart, searchCategorie, value, leo.LampData.Lamp.ID);
						if (!entries.Contains(newEntry))
							entries.Add(newEntry);
					}
					ldcSaved = true;
				}
				// If GetPhotometricFiles succeeds with an empty list, no entries are added but the
				// LDC still counts as saved, so neither the surface fallback nor the exception is
				// reached.
				if (!ldcSaved && leo.LampData != null && leo.LampData.Module != null && leo.LampData.Equip.LampCanOverridePhotometry && leo.LightEmittingSurface.LampCanOverridePhotometry)
				{
					List<File> moduleFiles = null;
					if (GetPhotometricFiles(leo.LampData.Module, out moduleFiles) && moduleFiles != null)
					{
						foreach (File file in moduleFiles)
						{
							var value = file.ID;
							foreach (var langId in langIds)
							{
								// Every module file is recorded with the module's ID as parent, so
								// one module can yield several entries per language.
								newEntry = new SearchTableEntry(articleId, langId, productPart, searchCategorie, value, leo.LampData.Module.ID);
								if (!entries.Contains(newEntry))
									entries.Add(newEntry);
							}
						}
						ldcSaved = true;
					}
				}
				// This loop runs even when an earlier branch already saved an entry, so an
				// optional lamp's file can be added alongside it.
				foreach (LampData LDO in leo.LampDataOptionals ?? Enumerable.Empty<LampData>())
				{
					if (LDO.Equip.LampCanOverridePhotometry && LDO.Lamp != null && LDO.Lamp.PhotometryFile != null)
					{
						var value = LDO.Lamp.PhotometryFile.ID;
						foreach (var langId in langIds)
						{
							newEntry = new SearchTableEntry(articleId, langId, productPart, searchCategorie, value, LDO.Lamp.ID);
							if (!entries.Contains(newEntry))
								entries.Add(newEntry);
						}
						ldcSaved = true;
						// Only the first optional lamp with an overriding photometry file is used.
						break;
					}
				}
			}

			// Fallback to the surface's LDC, taken only when no override source produced anything.
			if (!ldcSaved)
			{
				if (leo.LightEmittingSurface != null && leo.LightEmittingSurface.LDC != null)
				{
					var value = leo.LightEmittingSurface.LDC.ID;
					foreach (var langId in langIds)
					{
						newEntry = new SearchTableEntry(articleId, langId, productPart, searchCategorie, value, leo.LightEmittingSurface.ID);
						if (!entries.Contains(newEntry))
							entries.Add(newEntry);
					}
					ldcSaved = true;
				}
			}
			if (!ldcSaved)
				throw new Exception("No LDC found.");
		}

		/// <summary>
		/// Returns 0.0 both for an unknown replication ID and for an article with no stored value,
		/// so callers cannot tell these cases apart. Only the first row is read. It is converted
		/// with the invariant culture, so a stored "1.5" is read as 1.5 regardless of the machine's
		/// locale.
		/// </summary>
		private double GetNumericLumSearchInfo(int articleNodeId, string replicationId)
		{
			var attributeId = GetAttributeIdFromReplicationId(replicationId);
			if (attributeId != 0)
			{
				var sql =
					"SELECT SingleValue FROM LS_AttributeValues WHERE ArticleNodeID = [ArticleNodeID:] AND AttributeID = [AttributeID:]";

				var pColl = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
				pColl.Add(new OleDatabaseCommandParameter("[ArticleNodeID:]", OleDbType.Integer, articleNodeId));
				pColl.Add(new OleDatabaseCommandParameter("[AttributeID:]", OleDbType.Integer, attributeId));
				DataTable table = _oleDatabaseAccess.ExecuteDBQuery(sql, pColl, false);
				if (table.Rows.Count > 0)
					return Convert.ToDouble(table.Rows[0][0], CultureInfo.InvariantCulture);
			}
			return 0.0;
		}

		/// <summary>
		/// Returns 0 when no attribute matches. Callers use 0 as the "not found" value. If several
		/// rows match, the first row returned is used.
		/// </summary>
		private int GetAttributeIdFromReplicationId(string replicationId)
		{
			var sql = "SELECT AttributeID FROM LS_Attribute WHERE ReplicationID = [ReplicationID:]";

			var pColl = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
			pColl.Add(new OleDatabaseCommandParameter("[ReplicationID:]", OleDbType.VarChar, replicationId));
			DataTable table = _oleDatabaseAccess.ExecuteDBQuery(sql, pColl, false);
			if (table.Rows.Count > 0)
				return Convert.ToInt32(table.Rows[0][0]);

			return 0;
		}

		/// <summary>
		/// A langId other than 0, 1031 or 2057 is queried as language 0. For example, 1036 becomes
		/// 0, while 2057 is kept. An unknown attribute or a missing text yields an empty string.
		/// </summary>
		private string GetLumSearchAttributeTranslation(string replicationId, int langId)
		{
			var langToBeUsed = langId;
			if (langId != 0 && langId != 1031 && langId != 2057)
			{
				langToBeUsed = 0;
			}
			var attributeId = GetAttributeIdFromReplicationId(replicationId);

			if (attributeId != 0)
			{
				var sql = "SELECT DisplayName FROM LS_AttributeText WHERE AttributeID = [AttributeID:] AND LanguageID = [LanguageID:]";

				var pColl = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
				pColl.Add(new OleDatabaseCommandParameter("[AttributeID:]", OleDbType.Integer, attributeId));
				pColl.Add(new OleDatabaseCommandParameter("[LanguageID:]", OleDbType.Integer, langToBeUsed));
				DataTable table = _oleDatabaseAccess.ExecuteDBQuery(sql, pColl, false);
				if (table.Rows.Count > 0)
					return table.Rows[0][0].ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the first info of the requested type whose DialDefined flag is 1, or null when
		/// none matches.
		/// </summary>
		private Information GetInfoFromArticle(Article article, InfoTypes infoType)
		{
			var info = article.Infos.FirstOrDefault(t =>
			t.InformationTypeID == (int)infoType && t.DialDefined == 1);
			return info;
		}

		/// <summary>
		/// Lamp nodes (FormFactor type with Lamp subtype) are collected either directly under a top
		/// node or one level deeper beneath a Technique node. Lamps nested any deeper are not
		/// visited. Each match is loaded through the file cache in the given language.
		/// </summary>
		public static IList<LampGeometry> GetEquipmentLamps(int equipmentId, int langId, DBA dba)
		{
			var optics = new List<LampGeometry>();
			var topNodes = dba.GetTopNodes(equipmentId, false);

			foreach (var topNode in topNodes)
			{
				var subNodes = dba.GetSubNodes(topNode.Id, false);

				foreach (var subNode in subNodes)
				{
					if (subNode.Type == NodeTypes.FormFactor && subNode.SubType == NodeSubTypes.Lamp)
					{
						var lamp = dba.GetLampUsingFileCache(subNode.Id, langId, false);
						optics.Add(lamp);
					}
					else if (subNode.Type == NodeTypes.Technique)
					{
						var techniqueSubNodes = dba.GetSubNodes(subNode.Id, false);
						foreach (var techniqueSubNode in techniqueSubNodes)
							if (techniqueSubNode.Type == NodeTypes.FormFactor && techniqueSubNode.SubType == NodeSubTypes.Lamp)
							{
								var lamp = dba.GetLampUsingFileCache(techniqueSubNode.Id, langId, false);
								optics.Add(lamp);
							}
					}
				}
			}
			return optics;
		}

		/// <summary>
		/// True only when the equipment has exactly one lamp and that lamp is flagged as absolute
		/// photometry. Zero lamps or two lamps both give false.
		/// </summary>
		private bool IsAbsolutePhotometryEquipment(Equipment equipment, DBA dba)
		{
			var optics = GetEquipmentLamps(equipment.ID, 0, dba);
			return optics.Count == 1 && optics[0].LampData.IsAbsolutePhotometry;
		}

		/// <summary>
		/// Returns null for a null article or language list. A failure in ULDEngine.GetDataItems is
		/// swallowed and treated as having no data items, which gives an empty result.
		/// </summary>
		private List<SearchTableEntry> GetArticleLightSourceNames(Article art, IEnumerable<int> languages)
		{
			if (art == null || languages == null)
				return null;

			var items = new List<DataItem>();
			try
			{
				items = ULDEngine.GetDataItems(art);
			}
			catch (Exception)
			{
				items = new List<DataItem>();
			}

			var alreadyIn = new List<int>();   // keeps track of modules already inserted.
			var result = new List<SearchTableEntry>();

			foreach (var item in items)
			{
				// The exception is raised only when the article has exactly one data item and it
				// has no LEOs. With several items, empty LEO lists are simply skipped.
				if (items.Count == 1 && item.LEOList.Count == 0)
					throw new Exception("No light emitting surface found.");

				foreach (var leo in item.LEOList)
				{
					// prefer modules for naming as they are showing the colors and basis and the distinguishing factor

					if (leo.LampData != null && leo.LampData.Module != null)
					{
						var mod = leo.LampData.Module;
						// only modules with a photometry file are named.
						if (!alreadyIn.Contains(mod.ID))
						{
							var hasPhotometry = false;
							foreach (var inf in mod.Infos)
							{
								// A module counts as having photometry when it has a DialDefined
								// photometry-file reference with a positive numeric content.
								if (inf.DialDefined == 1 && inf.InformationTypeID == (int)InfoTypes.LightingTechnicalPhotometryFileRef && inf.NumericContent > 0)
								{
									hasPhotometry = true;
									break;
								}
							}
							if (hasPhotometry && mod.Name != null)
							{
								alreadyIn.Add(mod.ID);
								
								foreach (var langId in languages)
								{
									var temp = new SearchTableEntry(art.ID, langId, ProductParts.Luminaire, SearchCategories.Name);
									temp.ParentId = mod.ID;
									// Uses the translation for the language when one exists,
									// otherwise the name's base content.
									temp.Value = mod.Name.Translations.ContainsKey(langId) ? mod.Name.Translations[langId] : mod.Name.Content;
									result.Add(temp);
								}
							}
						}
					}
					else
					{
						// check lamp in LampData first
						if (leo.LampData != null && leo.LampData.Lamp != null)
						{
							foreach (var langId in languages)
							{
								var temp = new SearchTableEntry(art.ID, langId, ProductParts.Luminaire, SearchCategories.Name);
								temp.ParentId = leo.LampData.Lamp.ID;
								temp.Value = leo.LampData.Lamp.Name.Translations.ContainsKey(langId) ? leo.LampData.Lamp.Name.Translations[langId] : leo.LampData.Lamp.Name.Content;
								result.Add(temp);
							}
						}
						// Optional lamps are named in addition to the main LampData lamp, one
						// entry per language for each.
						foreach (var ldo in leo.LampDataOptionals)
						{
							var lamp = ldo.Lamp;
							if (lamp != null)
							{
								foreach (var langId in languages)
								{
									var temp = new SearchTableEntry(art.ID, langId, ProductParts.Luminaire, SearchCategories.Name);
									temp.ParentId = lamp.ID;
									temp.Value = lamp.Name.Translations.ContainsKey(langId) ? lamp.Name.Translations[langId] : lamp.Name.Content;
									result.Add(temp);
								}
							}
						}
					}
				}
			}
			return result;
		}
	}
}
