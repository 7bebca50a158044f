// Stand-in for DIALux's COM automation library Dial.Dialux.M3DToolBox: descriptions of DIALux 3D models
// (M3D: one luminaire body, M4D: several data items) with their light-emitting objects and previews.
// The binary model formats can only be read by DIALux, so a loaded model keeps its bytes and offers
// no descriptions or previews: the callers then keep the geometry they hold themselves.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Dial.Dialux.M3DToolBox
{
    public interface IStaticCollection : IEnumerable
    {
    }

    public interface IPreview
    {
        object SavePictureToSafearray();
    }

    public interface ILEODescr
    {
        string Name { get; }
        object[] Position { get; }
        object[] Rotation { get; }
        object[] Size { get; }
        int Shape2D { get; }
    }

    public interface IDataItemDescr3
    {
        string Name { get; }
        object LEODescrs { get; }
    }

    public interface IM3DDescr3
    {
        void LoadSafeArray(ref object content);
        object LEODescrs { get; }
    }

    internal class StaticCollection : List<object>, IStaticCollection
    {
    }

    public class M3DDescr : IM3DDescr3
    {
        private byte[] content;

        public object LEODescrs { get; } = new StaticCollection();

        public object Previews { get; } = new StaticCollection();

        public void LoadSafeArray(ref object content)
        {
            this.content = (byte[])content;
        }
    }

    public class M4DDescr
    {
        private byte[] content;

        public object DataItemDescrs { get; } = new StaticCollection();

        public void LoadSafeArray(ref object content)
        {
            this.content = (byte[])content;
        }
    }
}
