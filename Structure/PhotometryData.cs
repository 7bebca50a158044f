/*
 * Serializable settings for one photometric entry: ID, distribution type, dim value, emergency
 * flag, parasitic power, flux correction, lamp override and update flags, and LDT insertion side,
 * each a plain get/set property. The position and rotation properties are marked Obsolete, and
 * their attribute messages point to GeoModX, GeoModY and GeoModZ instead.
 */
using System;

namespace Structure
{
	[Serializable]
	public class PhotometryData
	{
		/// <summary>
		/// -1 is the initial ID, held until one is assigned.
		/// </summary>
		private int m_ID = -1;
		private double m_RotX;
		private double m_RotY;
		private double m_RotZ;
		private double m_PosX;
		private double m_PosY;
		private double m_PosZ;
		/// <summary>
		/// Starts at 1.0; LumDistType, LampUpdateFlag and LDTInsertionSide all start at 1, and
		/// LampCanOverridePhotometry starts true.
		/// </summary>
		private double m_FluxCorrectionFactor = 1.0;
		private int m_LumDistType = 1;
		private double m_DimValue;
		private bool m_Emergency;
		private int m_CIELightEmittingObjTypeID;
		private double m_ParasiticPower;
		private bool m_LampCanOverridePhotometry = true;
		private int m_LampUpdateFlag = 1;
		private int m_LDTInsertionSide = 1;

		public int ID
		{
			get { return m_ID; }
			set { m_ID = value; }
		}

		/// <summary>
		/// The Obsolete attribute only raises compiler warnings for callers; the backing fields
		/// still hold values and are still serialized with the object.
		/// </summary>
		[Obsolete("Wird nicht verwendet: Zur Rotation der LEO-Fläche GeoModX benutzen!")]
		public double RotX
		{
			get { return m_RotX; }
			set { m_RotX = value; }
		}

		[Obsolete("Wird nicht verwendet: Zur Rotation der LEO-Fläche GeoModY benutzen!")]
		public double RotY
		{
			get { return m_RotY; }
			set { m_RotY = value; }
		}

		[Obsolete("Wird nicht verwendet: Zur Rotation der LEO-Fläche GeoModZ benutzen!")]
		public double RotZ
		{
			get { return m_RotZ; }
			set { m_RotZ = value; }
		}

		[Obsolete("Wird nicht verwendet: Zur Positionierung der LEO-Fläche GeoModX benutzen!")]
		public double PosX
		{
			get { return m_PosX; }
			set { m_PosX = value; }
		}

		[Obsolete("Wird nicht verwendet: Zur Positionierung der LEO-Fläche GeoModY benutzen!")]
		public double PosY
		{
			get { return m_PosY; }
			set { m_PosY = value; }
		}

		[Obsolete("Wird nicht verwendet: Zur Positionierung der LEO-Fläche GeoModZ benutzen!")]
		public double PosZ
		{
			get { return m_PosZ; }
			set { m_PosZ = value; }
		}

		public int LumDistType
		{
			get { return m_LumDistType; }
			set { m_LumDistType = value; }
		}

		public double DimValue
		{
			get { return m_DimValue; }
			set { m_DimValue = value; }
		}

		public bool Emergency
		{
			get { return m_Emergency; }
			set { m_Emergency = value; }
		}

		public int CIELightEmittingObjTypeID
		{
			get { return m_CIELightEmittingObjTypeID; }
			set { m_CIELightEmittingObjTypeID = value; }
		}

		public double ParasiticPower
		{
			get { return m_ParasiticPower; }
			set { m_ParasiticPower = value; }
		}

		public bool LampCanOverridePhotometry
		{
			get { return m_LampCanOverridePhotometry; }
			set { m_LampCanOverridePhotometry = value; }
		}

		public int LampUpdateFlag
		{
			get { return m_LampUpdateFlag; }
			set { m_LampUpdateFlag = value; }
		}

		public double FluxCorrectionFactor
		{
			get { return m_FluxCorrectionFactor; }
			set { m_FluxCorrectionFactor = value; }
		}

		public int LDTInsertionSide
		{
			get { return m_LDTInsertionSide; }
			set { m_LDTInsertionSide = value; }
		}
	}
}
