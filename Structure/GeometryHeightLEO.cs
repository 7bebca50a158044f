using System;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using PhotometricFunctions;

namespace Structure
{
	/// <summary>
	/// Holds the heights measured in C0, C90, C180, C270 to the luminaire element during the LEO measurement.
	/// </summary>
	[Serializable]
	public class GeometryHeightLEO
	{
		/// <summary>
		/// -1 until the geometry ID is assigned. The four heights default to 0, so an unset
		/// direction reads the same as a measured zero.
		/// </summary>
		private int m_ID = -1;
		private double m_HeightC0;
		private double m_HeightC180;
		private double m_HeightC270;
		private double m_HeightC90;

		/// <summary>
		/// Gets or sets the geometry ID
		/// </summary>
		public int ID
		{
			get { return m_ID; }
			set { m_ID = value; }
		}

		/// <summary>
		/// Gets or sets the heigth in C0.
		/// </summary>
		public double HeightC0
		{
			get { return m_HeightC0; }
			set { m_HeightC0 = value; }
		}

		/// <summary>
		/// Gets or sets the height in C90.
		/// </summary>
		public double HeightC90
		{
			get { return m_HeightC90; }
			set { m_HeightC90 = value; }
		}

		/// <summary>
		/// Gets or sets the heigth in C180.
		/// </summary>
		public double HeightC180
		{
			get { return m_HeightC180; }
			set { m_HeightC180 = value; }
		}

		/// <summary>
		/// Gets or sets the height in C270.
		/// </summary>
		public double HeightC270
		{
			get { return m_HeightC270; }
			set { m_HeightC270 = value; }
		}

	}
}
