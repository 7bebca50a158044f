// Stand-in for DIALux's COM automation library Dial.Dialux.UnifiedLuminaireData: the light-emitting object
// (LEO) with its photometry and lamp data. A photometry file (EULUMDAT or IES) is read through the
// photometry parser of Dial.PhotometrySuite.Import; SaveAsSafearray writes the held photometry as EULUMDAT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Dial.Dialux.UnifiedLuminaireData
{
    public interface LightEmittingObj
    {
        void LoadFile(string fileName);
        void LoadFromSafearray(ref object content);
        object SaveAsSafearray(int type);
        tagVec3D Size { get; }
        PhotometricObj PhotometricObj { get; }
    }

    public interface ILightEmittingObj3
    {
        double HeightC0 { get; }
        double HeightC90 { get; }
        double HeightC180 { get; }
        double HeightC270 { get; }
        int Shape2D { get; }
        tagVec3D Size { get; }
        PhotometricObj PhotometricObj { get; }
        LampData get_LampData(int index);
    }

    public interface ILightEmittingObjDisp8
    {
        int ID { get; set; }
        string Name { get; set; }
        object Position { get; set; }
        object Rotation { get; set; }
        object Size { get; set; }
        int Shape2D { get; set; }
        void LoadFromSafearray(ref object content);
    }

    [Serializable]
    public class LightEmittingObjClass : LightEmittingObj, ILightEmittingObj3, ILightEmittingObjDisp8
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int Shape2D { get; set; }
        public tagVec3D Size { get; set; }
        public tagVec3D Position { get; set; }
        public tagVec3D Rotation { get; set; }
        public double HeightC0 { get; set; }
        public double HeightC90 { get; set; }
        public double HeightC180 { get; set; }
        public double HeightC270 { get; set; }
        public PhotometricObj PhotometricObj { get; private set; } = new PhotometricObj();
        public List<LampData> LampData { get; } = new List<LampData>();

        /// <summary>Size of the luminaire body the photometry file gives (m).</summary>
        internal tagVec3D LuminaireSize { get; set; }

        // header lines of the photometry file, written back by SaveAsSafearray
        private string company = "", measurementReport = "", luminaireNumber = "", fileName = "", dateUser = "";
        private int typeIndicator = 1;
        private double conversionFactor = 1, tilt;
        private double[] directRatios = new double[10];

        public LampData get_LampData(int index)
        {
            return LampData[index];
        }

        public void LoadFile(string fileName)
        {
            Load(File.ReadAllBytes(fileName));
        }

        public void LoadFromSafearray(ref object content)
        {
            Load((byte[])content);
        }

        internal void Load(byte[] content)
        {
            PhotometryReader.Read(content, this);
        }

        internal void SetHeader(string company, int typeIndicator, string measurementReport, string luminaireNumber, string fileName, string dateUser, double conversionFactor, double tilt, double[] directRatios)
        {
            this.company = company ?? "";
            this.typeIndicator = typeIndicator;
            this.measurementReport = measurementReport ?? "";
            this.luminaireNumber = luminaireNumber ?? "";
            this.fileName = fileName ?? "";
            this.dateUser = dateUser ?? "";
            this.conversionFactor = conversionFactor;
            this.tilt = tilt;
            if (directRatios != null && directRatios.Length == 10) this.directRatios = directRatios;
        }

        /// <summary>The held photometry as the bytes of a EULUMDAT file (all C-planes, no symmetry).</summary>
        public object SaveAsSafearray(int type)
        {
            PhotometricObj p = PhotometricObj;
            StringBuilder sb = new StringBuilder();
            Action<object> line = v => sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)).Append("\r\n");
            Func<double, string> mm = m => (m * 1000).ToString("0", CultureInfo.InvariantCulture);
            double dc = p.NrCPlanes > 1 ? p.get_CPlane(1) - p.get_CPlane(0) : 0;
            double dg = p.NrGAngles > 1 ? p.get_GAngle(1) - p.get_GAngle(0) : 0;
            bool round = Shape2D == 2;
            line(company);
            line(typeIndicator);
            line(0);
            line(p.NrCPlanes);
            line(dc);
            line(p.NrGAngles);
            line(dg);
            line(measurementReport);
            line(Name);
            line(luminaireNumber);
            line(fileName);
            line(dateUser);
            line(mm(LuminaireSize.m_Y));
            line(mm(LuminaireSize.m_X));
            line(mm(LuminaireSize.m_Z));
            line(mm(round ? Size.m_X : Size.m_Y));
            line(mm(round ? 0 : Size.m_X));
            line(mm(HeightC0));
            line(mm(HeightC90));
            line(mm(HeightC180));
            line(mm(HeightC270));
            line(p.EtaB);
            line(p.EtaA);
            line(conversionFactor);
            line(tilt);
            line(LampData.Count);
            foreach (LampData l in LampData)
            {
                line(l.NoLamps);
                line(l.get_Name(0));
                line(l.Flux);
                line(l.ColorTemperature);
                line(l.ColorRendering);
                line(l.TotalLoad);
            }
            foreach (double d in directRatios) line(d);
            for (int c = 0; c < p.NrCPlanes; c++) line(p.get_CPlane(c));
            for (int g = 0; g < p.NrGAngles; g++) line(p.get_GAngle(g));
            for (int c = 0; c < p.NrCPlanes; c++)
                for (int g = 0; g < p.NrGAngles; g++)
                    line(p.get_I2(c, g));
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        object ILightEmittingObjDisp8.Position
        {
            get { return Vec.ToArray(Position); }
            set { Position = Vec.FromArray(value); }
        }

        object ILightEmittingObjDisp8.Rotation
        {
            get { return Vec.ToArray(Rotation); }
            set { Rotation = Vec.FromArray(value); }
        }

        object ILightEmittingObjDisp8.Size
        {
            get { return Vec.ToArray(Size); }
            set { Size = Vec.FromArray(value); }
        }
    }

    /// <summary>The intensity table of a LEO: C-planes x gamma angles (cd/klm), with LOR (EtaA) and downward flux fraction (EtaB) in %.</summary>
    [Serializable]
    public class PhotometricObj
    {
        private double[] cPlanes = new double[0];
        private double[] gAngles = new double[0];
        private double[,] intensities = new double[0, 0];

        public int NrCPlanes { get { return cPlanes.Length; } }
        public int NrGAngles { get { return gAngles.Length; } }
        public double EtaA { get; set; }
        public double EtaB { get; set; }

        internal void SetTable(double[] cPlanes, double[] gAngles, double[,] intensities)
        {
            this.cPlanes = cPlanes;
            this.gAngles = gAngles;
            this.intensities = intensities;
        }

        public double get_CPlane(int index) { return cPlanes[index]; }
        public void set_CPlane(int index, double value) { cPlanes[index] = value; }
        public double get_GAngle(int index) { return gAngles[index]; }
        public void set_GAngle(int index, double value) { gAngles[index] = value; }
        public double get_I2(int cPlane, int gAngle) { return intensities[cPlane, gAngle]; }
        public void set_I2(int cPlane, int gAngle, double value) { intensities[cPlane, gAngle] = value; }
    }

    /// <summary>One set of lamps of a LEO.</summary>
    [Serializable]
    public class LampData
    {
        private readonly Dictionary<short, string> names = new Dictionary<short, string>();

        public int NoLamps { get; set; }
        public double TotalLoad { get; set; }
        public double Flux { get; set; }
        public string ColorTemperature { get; set; } = "";
        public string ColorRendering { get; set; } = "";

        public string get_Name(short language)
        {
            string name;
            return names.TryGetValue(language, out name) || names.TryGetValue(0, out name) ? name : "";
        }

        public void set_Name(short language, string name)
        {
            names[language] = name;
        }
    }
}
