// Stand-in for DIALux's COM automation library Dial.Dialux.UnifiedLuminaireData: the filter controller
// of a product, its filter objects (with spectrum and translated article names/numbers) and the relations
// that assign filters to light-emitting objects, kept in memory.
using System;
using System.Collections.Generic;

namespace Dial.Dialux.UnifiedLuminaireData
{
    public interface IFilterControllerDisp
    {
        int NrFilterObj { get; }
        int NrFilterRelationObj { get; }
        void AddFilterObj(FilterObj filterObj);
        void AddFilterRelationObj(IFilterRelationObjDisp filterRelationObj);
        object get_FilterObj(int index);
        object get_FilterRelationObj(int index);
    }

    [Serializable]
    public class FilterControllerClass : IFilterControllerDisp
    {
        public List<FilterObj> FilterObj { get; } = new List<FilterObj>();
        public List<IFilterRelationObjDisp> FilterRelationObj { get; } = new List<IFilterRelationObjDisp>();

        public int NrFilterObj { get { return FilterObj.Count; } }
        public int NrFilterRelationObj { get { return FilterRelationObj.Count; } }

        public void AddFilterObj(FilterObj filterObj) { FilterObj.Add(filterObj); }
        public void AddFilterRelationObj(IFilterRelationObjDisp filterRelationObj) { FilterRelationObj.Add(filterRelationObj); }
        public object get_FilterObj(int index) { return FilterObj[index]; }
        public object get_FilterRelationObj(int index) { return FilterRelationObj[index]; }
    }

    public interface FilterObj
    {
        int ID { get; set; }
        string SpectrumName { get; set; }
        void put_Spectrum(_SPECTRUM spectrum);
        void set_ArticleName(short language, string name);
        void set_ArticleNo(short language, string number);
    }

    [Serializable]
    public class FilterObjClass : FilterObj
    {
        public int ID { get; set; }
        public string SpectrumName { get; set; }
        public _SPECTRUM Spectrum { get; private set; }
        public Dictionary<short, string> ArticleName { get; } = new Dictionary<short, string>();
        public Dictionary<short, string> ArticleNo { get; } = new Dictionary<short, string>();

        public void put_Spectrum(_SPECTRUM spectrum) { Spectrum = spectrum; }
        public void set_ArticleName(short language, string name) { ArticleName[language] = name; }
        public void set_ArticleNo(short language, string number) { ArticleNo[language] = number; }
    }

    public interface IFilterRelationObjDisp
    {
        int ID { get; set; }
        int LeoID { get; set; }
        void AddFilterObjID(int filterObjId);
    }

    [Serializable]
    public class FilterRelationObjClass : IFilterRelationObjDisp
    {
        public int ID { get; set; }
        public int LeoID { get; set; }
        public List<int> FilterObjIDs { get; } = new List<int>();

        public void AddFilterObjID(int filterObjId) { FilterObjIDs.Add(filterObjId); }
    }
}
