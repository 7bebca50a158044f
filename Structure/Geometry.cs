/*
 * A geometry node whose numeric and flag properties live in an optional GeometryData: getters read
 * it or, while it is null, a shared static default instance, and setters create a private instance
 * on first write. The M3D model is the file among the inherited Files marked with the Geometry
 * subtype. Part name and rotation order are dial-defined info values, and Parent may link only two
 * LuminaireCase geometries.
 */
using System;
using StructureEnums;

namespace Structure
{
    [Serializable]
    public class Geometry:BasicFilesObject
    {
        #region Member

        private GeometryModification m_ModX;
        private GeometryModification m_ModY;
        private GeometryModification m_ModZ;
        private Spectrum m_SpectrumRef;
        /// <summary>
        /// Null until a setter or GeoData assigns it; the size, shape, color and flag accessors all
        /// read through it.
        /// </summary>
        private GeometryData m_GeoData;
        private Geometry m_Parent;
        #endregion

        #region Properties

        /// <summary>
        /// Every GeometryData-backed setter calls this first, so writes never reach the shared
        /// default instance.
        /// </summary>
        private void TestAndCreateGeoData()
        {
            if (m_GeoData == null)
            {
                m_GeoData = new GeometryData();
            }
        }
        public File M3D
        {
            get
            {
                // Returns the first non-null file marked with the Geometry subtype, or null.
                foreach (File file in Files)
                {
                    if (file != null && file.NodeSubType == (int)StructureEnums.M3dTypes.Geometry)
                    {
                        return file;
                    }
                }
                return null;
            }
            set
            {
                SetM3DFile(value);
            }
        }

        /// <summary>
        /// Replaces the first file marked Geometry, stamping that subtype on the new file; passing
        /// null removes that file instead. When none was found, a non-null file is appended, and
        /// null changes nothing.
        /// </summary>
        private void SetM3DFile(File m3DFile)
        {
            bool hasSet = false;
            for (int i=0;i<Files.Count; i++)
            {
                if (Files[i] != null && Files[i].NodeSubType == (int)StructureEnums.M3dTypes.Geometry)
                {
                    if (m3DFile!=null)
                    {
                    m3DFile.NodeSubType=(int)StructureEnums.M3dTypes.Geometry;
                    Files[i] = m3DFile;
                    hasSet = true;
                    }
                    else
                    {
                        // The loop breaks right after removal, so the shifted indices are never
                        // visited.
                        Files.RemoveAt(i);
                    }
                    break;
                }
            }
            if (!hasSet && m3DFile!=null)
            {
                m3DFile.NodeSubType = (int)StructureEnums.M3dTypes.Geometry;
                Files.Add(m3DFile);
            }
        }

        public GeometryData GeoData
        {
            // Assigning null makes the getters fall back to the shared defaults again.
            set { m_GeoData = value; }
            get { return m_GeoData; }
        }

        /// <summary>
        /// One instance shared by every Geometry; the setters here never write to it, so its values
        /// act as defaults.
        /// </summary>
        private static readonly GeometryData m_InitialGeoData = new GeometryData();

        public int GeoDataID
        {
            get { return m_GeoData != null ? m_GeoData.ID : m_InitialGeoData.ID; }
            set { TestAndCreateGeoData(); m_GeoData.ID = value; }
        }

        public int GeometryTypeID
        {
            get { return m_GeoData != null ? m_GeoData.GeometryTypeID : m_InitialGeoData.GeometryTypeID; }
            set { TestAndCreateGeoData(); m_GeoData.GeometryTypeID = value; }
        }

        public int Shape2D
        {
            get { return m_GeoData != null ? m_GeoData.Shape2D : m_InitialGeoData.Shape2D; }
            set { TestAndCreateGeoData(); m_GeoData.Shape2D = value; }
        }

        public int Shape3D
        {
            get { return m_GeoData != null ? m_GeoData.Shape3D : m_InitialGeoData.Shape3D; }
            set { TestAndCreateGeoData(); m_GeoData.Shape3D = value; }
        }

        public Double SizeX
        {
            get { return m_GeoData != null ? m_GeoData.SizeX : m_InitialGeoData.SizeX; }
            // Negative values are ignored without error, e.g. SizeX = -1 keeps the previous value;
            // zero is accepted.
            set { if (value >= 0) { TestAndCreateGeoData(); m_GeoData.SizeX = value; } }
        }

        public Double SizeY
        {
            get { return m_GeoData != null ? m_GeoData.SizeY : m_InitialGeoData.SizeY; }
            set { if (value >= 0) { TestAndCreateGeoData(); m_GeoData.SizeY = value; } }
        }

        public Double SizeZ
        {
            get { return m_GeoData != null ? m_GeoData.SizeZ : m_InitialGeoData.SizeZ; }
            set { if (value >= 0) { TestAndCreateGeoData(); m_GeoData.SizeZ = value; } }
        }

        /// <summary>
        /// The three modification slots are plain references with no validation and start null.
        /// </summary>
        public GeometryModification ModX
        {
            set { m_ModX = value; }
            get { return m_ModX; }
        }

        public GeometryModification ModY
        {
            set { m_ModY = value; }
            get { return m_ModY; }
        }

        public GeometryModification ModZ
        {
            set { m_ModZ = value; }
            get { return m_ModZ; }
        }

        public int Color
        {
            get { return m_GeoData != null ? m_GeoData.Color : m_InitialGeoData.Color; }
            set { TestAndCreateGeoData(); m_GeoData.Color = value; }
        }

        public Spectrum SpectrumRef
        {
            set { m_SpectrumRef = value; }
            get { return m_SpectrumRef; }
        }

        public string PartName
        {
            get
            {
                return GetDialDefinedInfoValue(StructureEnums.InfoTypes.RelationGeoDisplayName, string.Empty) as string;
            }
            set
            {
                SetDialDefinedInfoValue(StructureEnums.InfoTypes.RelationGeoDisplayName, value);
            }
        }

        public int RotationOrder
        {
            get
            {
                // Reads 4 when no value is stored; the value is stored as a double.
                return (int)GetDialDefinedInfoValue(StructureEnums.InfoTypes.RelationGeoRotationOrder, 4d);
            }
            set
            {
                SetDialDefinedInfoValue(StructureEnums.InfoTypes.RelationGeoRotationOrder, (double)value);
            }
        }

        public Geometry Parent
        {
            get { return m_Parent; }
            set
            {
                // Null always clears the parent; otherwise this node and the new parent must both
                // have the LuminaireCase subtype at assignment time, or InvalidOperationException
                // is thrown.
                if (value == null || ((NodeSubType == (int)NodeSubTypes.LuminaireCase) &&
                                      (value.NodeSubType == (int)NodeSubTypes.LuminaireCase)))
                {
                    m_Parent = value;
                }
                else
                {
                    throw new InvalidOperationException("Both Geometry objects must have NodeSubType LuminaireCase!");
                }
            }
        }

        public bool IncludedInMeasurement
        {
            get { return m_GeoData != null ? m_GeoData.IncludedInMeasurement : m_InitialGeoData.IncludedInMeasurement; }
            set { TestAndCreateGeoData(); m_GeoData.IncludedInMeasurement = value; }
        }

        public bool Rotatable
        {
            get { return m_GeoData != null ? m_GeoData.Rotatable : m_InitialGeoData.Rotatable; }
            set { TestAndCreateGeoData(); m_GeoData.Rotatable = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Leaves GeoData null, so properties read the shared defaults until first written.
        /// </summary>
        public Geometry()
        {
            NodeType = (int)StructureEnums.NodeTypes.Geometry;
        }

        public Geometry(int id)
        {
            NodeType = (int)StructureEnums.NodeTypes.Geometry;
            // Sets only the node ID; GeoDataID is separate and lives in GeometryData.
            ID = id;
        }
        #endregion
    }
}
