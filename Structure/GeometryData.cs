using System;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using PhotometricFunctions;

namespace Structure
{
	/// <summary>
	/// Class which represents the geometric data of one geometry
	/// </summary>
	[Serializable]
	public class GeometryData
	{
		/// <summary>
		/// Plain serializable holder. Setters do no validation, so sizes may be zero or negative
		/// and the type and shape IDs are not range-checked.
		/// </summary>
		private int m_GeometryTypeID;

		private bool m_Rotatable;

		private int m_Shape2D;

		private int m_Shape3D;

		private double m_SizeX;

		private double m_SizeY;

		private double m_SizeZ;

		/// <summary>
		/// Default color, stored as a packed int. It applies until Color is set.
		/// </summary>
		private int m_Color = 12632256;

		/// <summary>
		/// -1 is the value until an ID is assigned.
		/// </summary>
		private int m_ID = -1;

		/// <summary>
		/// New geometry counts in measurement files unless this is cleared.
		/// </summary>
		private bool m_IncludedInMeasurement = true;
		
		/// <summary>
		/// Gets or sets the geometry type ID, which specifies what type of geometry is centent of the object
		/// </summary>
		public int GeometryTypeID
		{
			get { return m_GeometryTypeID; }
			set { m_GeometryTypeID = value; }
		}

		/// <summary>
		/// Gets or sets the geometry ID, which is the identifier to for what geometry this data is
		/// </summary>
		public int ID
		{
			get { return m_ID; }
			set { m_ID = value; }
		}

		/// <summary>
		/// Gets or sets the 2D shape ID, which specifies how the geometry is represented in the 2D view.
		/// </summary>
		public int Shape2D
		{
			get { return m_Shape2D; }
			set { m_Shape2D = value; }
		}

		/// <summary>
		/// Gets or sets the 3D shape ID, which specifies how the geometry is represented in the 3D view.
		/// </summary>
		public int Shape3D
		{
			get { return m_Shape3D; }
			set { m_Shape3D = value; }
		}

		/// <summary>
		/// Gets or sets the size in X dimension
		/// </summary>
		public double SizeX
		{
			get { return m_SizeX; }
			set { m_SizeX = value; }
		}

		/// <summary>
		/// Gets or sets the size in Y dimension
		/// </summary>
		public double SizeY
		{
			get { return m_SizeY; }
			set { m_SizeY = value; }
		}

		/// <summary>
		/// Gets or sets the size in Z dimension
		/// </summary>
		public double SizeZ
		{
			get { return m_SizeZ; }
			set { m_SizeZ = value; }
		}

		/// <summary>
		/// Gets or sets the color to represent the geometry as.
		/// </summary>
		public int Color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		/// <summary>
		/// Gets or sets whether this geometry is included in a measurement file.
		/// </summary>
		public bool IncludedInMeasurement
		{
			get { return m_IncludedInMeasurement; }
			set { m_IncludedInMeasurement = value; }
		}

		/// <summary>
		/// Gets or sets true whether object can be rotated in scene
		/// </summary>
		public bool Rotatable
		{
			get { return m_Rotatable; }
			set { m_Rotatable = value; }
		}

	}
}
