/*
 * Stores photometry records and maintenance-factor records through parameterized OLE DB commands.
 * Both save methods treat an ID of -1 as new: they take the next free ID from the
 * StructureRepository resolved through Locator, write it back onto the object, and insert.
 * SavePhotometryData otherwise updates the existing row by ID. CheckPhotometryMFInDB looks for a
 * maintenance-factor row with identical values and returns its ID, or -1 when none exists, the
 * same value SavePhotometryMF treats as new. The transaction flag is handed unchanged to every
 * database call, including the ID lookup, so all of them run the same way.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;


namespace Structure.Repositories
{
	/// <summary>
	/// Derives from DataRepository, which supplies the ExecuteDBNonQuery and ExecuteDBQuery helpers
	/// that bind the named parameters.
	/// </summary>
	internal class PhotometryRepository :
		DataRepository
	{
		/// <summary>
		/// Passes the database handle straight to the base repository; no state of its own is set
		/// up.
		/// </summary>
		public PhotometryRepository (DBI.DBI dbi) : base (dbi)
		{
		}


		//------------------
		public int SavePhotometryData (PhotometryData photoData, bool transaction)
		{
			// Accessing the Structure repo
			StructureRepository structureRepo = Locator.Resolve<StructureRepository>();

			// An ID of -1 marks a record that has never been saved; any other value is taken to be
			// an existing row.
			if (photoData.ID == -1)
			{
				// The new ID is assigned to the object before the insert, so the same value feeds
				// the ID parameter and is returned to the caller.
				photoData.ID = structureRepo.GetNextFreeId ("PhotometryData", transaction);
				
				// Each parameter name matches a [Name:] placeholder in the SQL text below, so
				// renaming one requires changing both.
				var args = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
				{
					new OleDatabaseCommandParameter("ID", OleDbType.Integer, photoData.ID),
					new OleDatabaseCommandParameter("PosX", OleDbType.Double, photoData.PosX),
					new OleDatabaseCommandParameter("PosY", OleDbType.Double, photoData.PosY),
					new OleDatabaseCommandParameter("PosZ", OleDbType.Double, photoData.PosZ),
					new OleDatabaseCommandParameter("RotX", OleDbType.Double, photoData.RotX),
					new OleDatabaseCommandParameter("RotY", OleDbType.Double, photoData.RotY),
					new OleDatabaseCommandParameter("RotZ", OleDbType.Double, photoData.RotZ),
					new OleDatabaseCommandParameter("LumDistTypeID", OleDbType.Integer, photoData.LumDistType),
					new OleDatabaseCommandParameter("DimValue", OleDbType.Double, photoData.DimValue),
					new OleDatabaseCommandParameter("Emergency", OleDbType.Boolean, photoData.Emergency),
					new OleDatabaseCommandParameter("CIELightEmittingObjTypeID", OleDbType.Integer, photoData.CIELightEmittingObjTypeID),
					new OleDatabaseCommandParameter("ParasiticPower", OleDbType.Double, photoData.ParasiticPower),
					new OleDatabaseCommandParameter("FluxCorrectionFactor", OleDbType.Double, photoData.FluxCorrectionFactor),
					new OleDatabaseCommandParameter("LampCanOverridePhotometry", OleDbType.Boolean, photoData.LampCanOverridePhotometry),
					new OleDatabaseCommandParameter("LampUpdateFlag", OleDbType.Integer, photoData.LampUpdateFlag),
					new OleDatabaseCommandParameter("LDTInsertionSide", OleDbType.Integer, photoData.LDTInsertionSide),
				};
				// Expects exactly one affected row; any other count is treated as a failed insert.
				if( this.ExecuteDBNonQuery (@"INSERT INTO PhotometryData (ID, PosX, PosY, PosZ, RotX, RotY, RotZ, LumDistTypeID, DimValue, Emergency, CIELightEmittingObjTypeID, ParasiticPower, FluxCorrectionFactor, LampCanOverridePhotometry, LampUpdateFlag, LDTInsertionSide) 
                                VALUES ([ID:], [PosX:], [PosY:], [PosZ:], [RotX:], [RotY:], [RotZ:], [LumDistTypeID:], [DimValue:], [Emergency:], [CIELightEmittingObjTypeID:], [ParasiticPower:], [FluxCorrectionFactor:], [LampCanOverridePhotometry:], [LampUpdateFlag:], [LDTInsertionSide:])",
						args, transaction) != 1)
				{
					// A bare exception without a message, so callers cannot tell the failure apart
					// by type.
					throw new Exception ();
				}
				// Returns the ID the record now carries in the table.
				return photoData.ID;
			}
			else
			{
				// Same field set as the insert, with ID moved to the end, where it binds the WHERE
				// clause rather than a SET column.
				var args = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
				{
					new OleDatabaseCommandParameter("PosX", OleDbType.Double, photoData.PosX),
					new OleDatabaseCommandParameter("PosY", OleDbType.Double, photoData.PosY),
					new OleDatabaseCommandParameter("PosZ", OleDbType.Double, photoData.PosZ),
					new OleDatabaseCommandParameter("RotX", OleDbType.Double, photoData.RotX),
					new OleDatabaseCommandParameter("RotY", OleDbType.Double, photoData.RotY),
					new OleDatabaseCommandParameter("RotZ", OleDbType.Double, photoData.RotZ),
					new OleDatabaseCommandParameter("LumDistTypeID", OleDbType.Integer, photoData.LumDistType),
					new OleDatabaseCommandParameter("DimValue", OleDbType.Double, photoData.DimValue),
					new OleDatabaseCommandParameter("Emergency", OleDbType.Boolean, photoData.Emergency),
					new OleDatabaseCommandParameter("CIELightEmittingObjTypeID", OleDbType.Integer, photoData.CIELightEmittingObjTypeID),
					new OleDatabaseCommandParameter("ParasiticPower", OleDbType.Double, photoData.ParasiticPower),
					new OleDatabaseCommandParameter("FluxCorrectionFactor", OleDbType.Double, photoData.FluxCorrectionFactor),
					new OleDatabaseCommandParameter("LampCanOverridePhotometry", OleDbType.Boolean, photoData.LampCanOverridePhotometry),
					new OleDatabaseCommandParameter("LampUpdateFlag", OleDbType.Integer, photoData.LampUpdateFlag),
					new OleDatabaseCommandParameter("LDTInsertionSide", OleDbType.Integer, photoData.LDTInsertionSide),
					new OleDatabaseCommandParameter("ID", OleDbType.Integer, photoData.ID) 
				};
				// Overwrites every column of the row with the object's current values; there is no
				// partial update.
				if(this.ExecuteDBNonQuery (@"UPDATE PhotometryData SET PosX=[PosX:], PosY=[PosY:], PosZ=[PosZ:], RotX=[RotX:], RotY=[RotY:], RotZ=[RotZ:], LumDistTypeID=[LumDistTypeID:], DimValue=[DimValue:], Emergency=[Emergency:], 
                CIELightEmittingObjTypeID=[CIELightEmittingObjTypeID:], ParasiticPower=[ParasiticPower:], FluxCorrectionFactor=[FluxCorrectionFactor:], LampCanOverridePhotometry=[LampCanOverridePhotometry:], LampUpdateFlag=[LampUpdateFlag:], LDTInsertionSide=[LDTInsertionSide:] WHERE ID=[ID:]",
						args, transaction) != 1)
				{
					// Raised when no row has this ID (count 0) or, should IDs be duplicated, more
					// than one row is changed.
					throw new Exception ();
				}
				// The ID is unchanged by an update, so the incoming value is returned.
				return photoData.ID;
			}
		}
		

		//----------------------
		public int CheckPhotometryMFInDB (PhotometryMF photoMF, bool transaction)
		{
			// Check if the MF is already in the data base
			var args = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
			{
				new OleDatabaseCommandParameter("Interval", OleDbType.Double, photoMF.MaintenanceInterval),
				new OleDatabaseCommandParameter("MFVeryClean", OleDbType.Double, photoMF.MFVeryClean),
				new OleDatabaseCommandParameter("MFClean", OleDbType.Double, photoMF.MFClean),
				new OleDatabaseCommandParameter("MFNormal", OleDbType.Double, photoMF.MFNormal),
				new OleDatabaseCommandParameter("MFDirty", OleDbType.Double, photoMF.MFDirty)
			};
			// Matches on exact equality of all five doubles, so 0.8 and 0.80000001 count as
			// different records.
			DataTable Results = this.ExecuteDBQuery(
					"SELECT ID FROM LightEmittingObjMF WHERE MaintenanceInterval=[Interval:] AND MaintenanceFactorVeryClean=[MFVeryClean:] AND MaintenanceFactorClean=[MFClean:] AND MaintenanceFactorNormal=[MFNormal:] AND MaintenanceFactorDirty=[MFDirty:]",
					args, transaction);
			// When several rows match, the first returned row wins; without ORDER BY, which row
			// that is is not defined.
			if(Results.Rows.Count > 0)
			{
				// Already in the database --> return the id
				return Convert.ToInt32(Results.Rows[0]["ID"]);
			}
			// -1 signals that no matching maintenance-factor row exists.
			return -1;
		}
		
		
		//----------------------
		public int SavePhotometryMF (PhotometryMF pmf, bool transaction)
		{
			// Accessing the Structure repo
			StructureRepository structureRepo = Locator.Resolve<StructureRepository>();

			// Only new records are handled; existing IDs fall through to the else branch.
			if (pmf.ID == -1)
			{
				// IDs come from the LightEmittingObjMF table, which is also the table
				// CheckPhotometryMFInDB searches.
				pmf.ID = structureRepo.GetNextFreeId ("LightEmittingObjMF", transaction);
				// Parameter names here differ from those in CheckPhotometryMFInDB (MFInterval vs
				// Interval); each only has to match its own SQL text.
				var args = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
				{
					new OleDatabaseCommandParameter("ID", OleDbType.Integer, pmf.ID),
					new OleDatabaseCommandParameter("MFInterval", OleDbType.Double, pmf.MaintenanceInterval),
					new OleDatabaseCommandParameter("MFVeryClean", OleDbType.Double, pmf.MFVeryClean),
					new OleDatabaseCommandParameter("MFClean", OleDbType.Double, pmf.MFClean),
					new OleDatabaseCommandParameter("MFNormal", OleDbType.Double, pmf.MFNormal),
					new OleDatabaseCommandParameter("MFDirty", OleDbType.Double, pmf.MFDirty)
				};
				// Exactly one inserted row is required; any other result raises an exception.
				if (this.ExecuteDBNonQuery (@"INSERT INTO LightEmittingObjMF (ID, MaintenanceInterval, MaintenanceFactorVeryClean, MaintenanceFactorClean, MaintenanceFactorNormal, MaintenanceFactorDirty) VALUES ([ID:], [MFInterval:], [MFVeryClean:], [MFClean:], [MFNormal:], [MFDirty:])",
						args, transaction) != 1)
				{
					// A message-less exception; the ID already set on pmf is left in place.
					throw new Exception ();
				}
				// Returns the newly assigned ID, which the caller can store as a reference.
				return pmf.ID;
			}
			else
			{
				throw new Exception ("GeometryHeightLEO-Update not implemented");
			}
		}
	}
}
