// Stand-in for DIALux's COM automation library Dial.Dialux.UnifiedLuminaireData (ULD = Unified Luminaire Data):
// the product, its data items and their light-emitting objects, kept in memory as plain objects.
// COM indexed properties and get_X(i)/set_X(i) accessors are ordinary lists and methods here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Dial.Dialux.UnifiedLuminaireData
{
    [Serializable]
    public struct tagVec3D
    {
        public double m_X;
        public double m_Y;
        public double m_Z;
    }

    public enum tagSpectrumType
    {
        eSpectrumType_Inorganic,
        SPTYPE_POINTS_FLOAT
    }

    /// <summary>Picture kinds DIALux draws of a photometry (polar light-distribution chart).</summary>
    public enum PictureFormat
    {
        PicBWPKtoeV
    }

    [Serializable]
    public struct _SPECTRUM
    {
        public double ColorTemperature;
        public tagSpectrumType Type;
        public double[] Values;
    }

    public interface IProduct
    {
        void AddDataItem(IDataItem dataItem);
    }

    public interface IProduct5
    {
        int ArticleID { get; set; }
    }

    public interface IProductDisp6
    {
        object FilterController { get; set; }
        object SaveSafeArray();
    }

    public interface Product : IProduct, IProduct5, IProductDisp6
    {
        List<DataItemClass> DataItem { get; }
    }

    [Serializable]
    public class ProductClass : Product
    {
        private static readonly byte[] Header = System.Text.Encoding.ASCII.GetBytes("ULD\n");

        public List<DataItemClass> DataItem { get; } = new List<DataItemClass>();

        public int ArticleID { get; set; }

        public object FilterController { get; set; }

        public void AddDataItem(IDataItem dataItem)
        {
            DataItem.Add((DataItemClass)dataItem);
        }

        /// <summary>The product as the bytes of a ULD file.</summary>
        public object SaveSafeArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(Header, 0, Header.Length);
                new BinaryFormatter().Serialize(stream, this);
                return stream.ToArray();
            }
        }

        /// <summary>A product from the bytes of a ULD file, null when the bytes are no ULD file.</summary>
        internal static ProductClass FromUld(byte[] content)
        {
            if (content == null || content.Length < Header.Length) return null;
            for (int i = 0; i < Header.Length; i++)
                if (content[i] != Header[i]) return null;
            using (MemoryStream stream = new MemoryStream(content, Header.Length, content.Length - Header.Length))
                return (ProductClass)new BinaryFormatter().Deserialize(stream);
        }

        /// <summary>A product with one data item holding one light-emitting object loaded from photometry bytes.</summary>
        internal static ProductClass FromPhotometry(byte[] content)
        {
            ProductClass product = new ProductClass();
            DataItemClass dataItem = new DataItemClass();
            LightEmittingObjClass leo = new LightEmittingObjClass();
            leo.Load(content);
            dataItem.Size = leo.LuminaireSize;
            dataItem.Name = leo.Name;
            dataItem.AddLightEmittingObj(leo);
            product.AddDataItem(dataItem);
            return product;
        }
    }

    public interface IDataItem
    {
        void AddLightEmittingObj(LightEmittingObj leo);
    }

    public interface IDataItemDisp8
    {
        object get_DataItem(int index);
        object get_LightEmittingObj(int index);
        int NrDataItems { get; }
        int NrLightEmittingObj { get; }
        int Shape3D { get; set; }
        object Size { get; set; }
    }

    [Serializable]
    public class DataItemClass : IDataItem, IDataItemDisp8
    {
        public string Name { get; set; }

        public int Shape3D { get; set; }

        public tagVec3D Size { get; set; }

        public List<DataItemClass> DataItem { get; } = new List<DataItemClass>();

        public List<LightEmittingObj> LightEmittingObj { get; } = new List<LightEmittingObj>();

        public int NrDataItems { get { return DataItem.Count; } }

        public int NrLightEmittingObj { get { return LightEmittingObj.Count; } }

        public void AddDataItem(DataItemClass dataItem)
        {
            DataItem.Add(dataItem);
        }

        public void AddLightEmittingObj(LightEmittingObj leo)
        {
            LightEmittingObj.Add(leo);
        }

        public object get_DataItem(int index)
        {
            return DataItem[index];
        }

        public object get_LightEmittingObj(int index)
        {
            return LightEmittingObj[index];
        }

        object IDataItemDisp8.Size
        {
            get { return Vec.ToArray(Size); }
            set { Size = Vec.FromArray(value); }
        }
    }

    internal static class Vec
    {
        internal static object[] ToArray(tagVec3D v)
        {
            return new object[] { v.m_X, v.m_Y, v.m_Z };
        }

        internal static tagVec3D FromArray(object value)
        {
            object[] a = (object[])value;
            return new tagVec3D { m_X = Convert.ToDouble(a[0]), m_Y = Convert.ToDouble(a[1]), m_Z = Convert.ToDouble(a[2]) };
        }
    }
}
