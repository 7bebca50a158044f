using static Structure.Helper;
using StructureEnums;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

// DIALux interfaces
using Dial.Dialux.UnifiedLuminaireData;
using Dial.Dialux.LuminaireDataTools;
using Dial.IO;
using System.Windows.Forms;
using M3DToolBox = Dial.Dialux.M3DToolBox;

namespace Structure
{
    /// <summary>
    /// This class holds some static methods you need to transfer the 
    /// luminaire data from a luminaire definition file, created in the luminaire editor, into a 
    /// Unified Luminaire Data object. This ULD object then can be placed in a product importer
    /// to send it to DIALux or it can be adapted to meet specific needs, filters, mirror information etc.
    /// </summary>    
    public static partial class ULDEngine
    {
        private const string m_MinRequiredDLX = "4.8.0.0";

        /// <summary>
        /// Gets or sets a value indicating whether to use 3D-geometry and geometry from the m3d definition file
        /// to set leo-geometry position, rotation and size.
        /// If true DialuxML files will be serialized and deserialized.
        /// </summary>
        /// <value>UseM3DToolBox</value>
        public static bool UseM3DToolBox { get; set; } = true;

        /// <summary>
        /// Gets the minimum required DIALux version for this ULDEngine.
        /// </summary>
        /// <value>MinRequiredDLXVersion</value>
        public static string MinRequiredDLXVersion => m_MinRequiredDLX;

        /// <summary>
        /// Gets or sets spectrum is given for every available channel or no spectrum is available.
        /// </summary>
        private static bool NoSprectrum = false;

        public static bool IgnoreRotationOrder = false;

        /// <summary>
        /// Entries below Warning are dropped unless MinErrorClassToLog is lowered.
        /// </summary>
        private static ErrorClass _minErrorClass = ErrorClass.Warning;
        /// <summary>
        /// Only errors greater or equal with this error class will be logged.
        /// </summary>
        public static ErrorClass MinErrorClassToLog
        {
            get { return _minErrorClass; }
            set { _minErrorClass = value; }
        }

        /// <summary>
        /// Only direct geometries are searched. The first filter found is returned, or null if
        /// there is none.
        /// </summary>
        private static Filter GetFilter(GeometryCombi geoCombi)
        {
            foreach (Geometry geo in geoCombi.Geometries)
            {
                if (geo.NodeSubType == (int)NodeSubTypes.Filter)
                {
                    return (Filter)geo;
                }
            }
            return null;
        }

        private static LampData GetLampData(GeometryCombi geoCombi)
        {
            return GetLampData(geoCombi, true);
        }

        /// <summary>
        /// Lamp data is built from the direct geometries of one combi. A later equipment, lamp or
        /// module overwrites an earlier one of the same kind.
        /// </summary>
        private static LampData GetLampData(GeometryCombi geoCombi, bool throwException)
        {
            LampData lampData = new LampData();
            foreach (Geometry geo in geoCombi.Geometries)
            {
                if (geo.NodeSubType == (int)NodeSubTypes.Equipment)
                {
                    lampData.Equip = (Equipment)geo;
                }

                if (geo.NodeSubType == (int)NodeSubTypes.Lamp)
                {
                    lampData.Lamp = (LampGeometry)geo;
                    lampData.Lamp.LinkOnly = true;
                }

                if (geo.NodeType == (int)NodeTypes.Module)
                {
                    lampData.Module = (Module)geo;
                    lampData.Module.LinkOnly = true;
                }
            }

            // Here && binds tighter than ||: lamp data needs an equipment plus a lamp or a module.
            // For example, an equipment with a module and no lamp passes.
            if (lampData.Equip == null || lampData.Lamp == null && lampData.Module == null)
            {
                if (throwException)
                {
                    throw new ArgumentException("No LampData found");
                }
                else
                {
                    return null;
                }
            }

            return lampData;
        }

        /// <summary>
        /// Gets a light emitting object from the given wrapper object representing a geometry
        /// combi node and all children on it.
        /// </summary>
        /// <param name="geoCombi">The wrapper object including all children for a geometry combi</param>
        /// <returns></returns>
        public static LEO GetLEO(GeometryCombi geoCombi)
        {
            return GetLEO(geoCombi, true);
        }

        /// <summary>
        /// Gets a light emitting object from the given wrapper object representing a geometry
        /// combi node and all children on it.
        /// </summary>
        /// <param name="geoCombi">The wrapper object including all children for a geometry combi</param>
        /// <param name="throwException">whether to throw exception or not</param>
        /// <returns></returns>
        public static LEO GetLEO(GeometryCombi geoCombi, bool throwException)
        {
            LEO leo = new LEO();
            // This is the index of the current GeometryCombiOptional, stored as OptionalID of the
            // full lamp data found in it. The first optional gets 0.
            int Counter = -1; //0-based

            // get light emitting surface
            foreach (Geometry geo in geoCombi.Geometries)
            {
                // The first light emitting surface wins.
                if (geo.NodeSubType == (int)NodeSubTypes.LightEmittingSurface)
                {
                    leo.LightEmittingSurface = (PhotometricGeometry)geo;
                    break;
                }
            }

            // get filter
            leo.Filter = GetFilter(geoCombi);

            // get filter optionals
            foreach (GeometryOptional geoOpt in geoCombi.GeometryOptionals)
            {
                foreach (Geometry geo in geoOpt.Geometries)
                {
                    if (geo is Filter)
                    {
                        leo.FilterOptionals.Add((Filter)geo);
                    }
                }
            }

            // get lamp data
            foreach (GeometryCombi geoCombiOriginal in geoCombi.GeometryCombis)
            {
                LampData lampData = GetLampData(geoCombiOriginal, false);
                if (lampData != null)
                {
                    leo.LampData = lampData;
                    // Only the first child combi that yields full lamp data becomes the main lamp
                    // data; later child combis are not examined.
                    break;
                }

                // A combi without full lamp data may hold a zone equipment, whose optional lamps
                // become optional lamp data without an OptionalID.
                Equipment equip = null;
                foreach (Geometry geo in geoCombiOriginal.Geometries)
                {
                    if (geo.NodeType == (int)NodeTypes.Zone && geo.NodeSubType == (int)NodeSubTypes.Equipment)
                    {
                        equip = (Equipment)geo;
                    }
                }
                if (equip != null)
                {
                    foreach (GeometryOptional geoOpt in geoCombiOriginal.GeometryOptionals)
                    {
                        foreach (Geometry geo in geoOpt.Geometries)
                        {
                            if (geo.NodeType == (int)NodeTypes.Zone && geo.NodeSubType == (int)NodeSubTypes.Lamp)
                            {
                                LampData ld = new LampData();
                                ld.Equip = equip;
                                ld.Lamp = (LampGeometry)geo;

                                leo.LampDataOptionals.Add(ld);
                            }
                        }
                    }
                }
            }

            // get lamp data optionals
            foreach (GeometryCombiOptional geoCombiOr in geoCombi.GeometryCombiOptionals)
            {
                Counter += 1;
                foreach (GeometryCombi geoCombiOriginal in geoCombiOr.GeometryCombis)
                {
                    // Unlike the loop above, every combi here is read. One combi can add both full
                    // lamp data and zone lamps.
                    LampData lampData = GetLampData(geoCombiOriginal, false);
                    if (lampData != null)
                    {
                        LampData ldOriginal = lampData;
                        ldOriginal.OptionalID = Counter;
                        leo.LampDataOptionals.Add(ldOriginal);
                    }

                    Equipment equip = null;
                    foreach (Geometry geo in geoCombiOriginal.Geometries)
                    {
                        if (geo.NodeType == (int)NodeTypes.Zone && geo.NodeSubType == (int)NodeSubTypes.Equipment)
                        {
                            equip = (Equipment)geo;
                        }
                    }
                    if (equip != null)
                    {
                        foreach (GeometryOptional geoOpt in geoCombiOriginal.GeometryOptionals)
                        {
                            foreach (Geometry geo in geoOpt.Geometries)
                            {
                                if (geo.NodeType == (int)NodeTypes.Zone && geo.NodeSubType == (int)NodeSubTypes.Lamp)
                                {
                                    LampData ld = new LampData();
                                    ld.Equip = equip;
                                    ld.Lamp = (LampGeometry)geo;

                                    leo.LampDataOptionals.Add(ld);
                                }
                            }
                        }
                    }
                }
            }

            // A LEO needs a surface and at least one lamp data, main or optional. Its photometry
            // is not checked here.
            if (leo.LightEmittingSurface == null || leo.LampData == null && leo.LampDataOptionals.Count <= 0)
            {
                if (throwException) throw new ArgumentException("No LEO found");
                else return null;
            }
            else
            {
                return leo;
            }
        }

        /// <summary>
        /// Gets a data item for the given wrapper object representing the geometry combi node 
        /// of a data item and all geometry combi nodes below it.
        /// </summary>
        /// <param name="geoCombi">The wrapper object representing the geometry combi node 
        /// of a data item and all geometry combi nodes below it.</param>
        /// <returns></returns>
        public static DataItem GetDataItem(GeometryCombi geoCombi)
        {
            return GetDataItem(geoCombi, true);
        }

        /// <summary>
        /// Gets a data item from the given wrapper object representing the geometry combi node 
        /// of a data item and all geometry combi nodes below it.
        /// </summary>
        /// <param name="geoCombi">The wrapper object representing the geometry combi node 
        /// of a data item and all geometry combi nodes below it.</param>
        /// <returns></returns>
        public static DataItem GetDataItem(GeometryCombi geoCombi, bool throwException)
        {
            DataItem dataItem = new DataItem();

            // get geometry
            foreach (Geometry geo in geoCombi.Geometries)
            {
                // The first data item geometry wins.
                if (geo.NodeSubType == (int)NodeSubTypes.DataItemGeometry)
                {
                    dataItem.Geo = geo;
                    break;
                }
            }

            // get light emitting objects
            foreach (GeometryCombi geoCombiOriginal in geoCombi.GeometryCombis)
            {
                // A child combi that fails to become a LEO is dropped without a log entry, so a
                // data item can end up without LEOs.
                try
                {
                    LEO leo = GetLEO(geoCombiOriginal, false);
                    if (leo != null) dataItem.LEOList.Add(leo);
                }
                catch { }
            }

            // Only a missing data item geometry rejects the data item.
            if (dataItem.Geo == null)
            {
                if (throwException) throw new ArgumentException("No DataItem found");
                else return null;
            }
            else
            {
                return dataItem;
            }
        }

        /// <summary>
        /// Gets a list of data items for the given article.
        /// </summary>
        /// <param name="article">The structure article for which the data items are requested,</param>
        /// <returns></returns>
        public static List<DataItem> GetDataItems(Article article)
        {            
            List<DataItem> dataItems = new List<DataItem>();

            // The geometry node really is an invalid node within the article and must be cleared 
            // so that the structure objects in the article don't have to get a geometry parameter.
            // The geometry node is not disturbing Dialux's kernel therefore I added it here
            // because the geometries within the Article type are not accessible from outside the class assembly.
            foreach (Geometry geo in article.Geometries)
            {
                // Each data item geometry directly on the article becomes a data item of its own.
                DataItem dataItem = new DataItem();

                // get geometry
                if (geo.NodeSubType == (int)NodeSubTypes.DataItemGeometry)
                {
                    dataItem.Geo = geo;
                }

                // if a geometry is found => add a new data item object to the list of data items                
                if (dataItem.Geo != null)
                {
                    dataItems.Add(dataItem);
                }
            }

            // add leo to main data item
            if (dataItems.Count == 1)
            {
                // The article's top-level combis become LEOs of the only direct data item. With
                // two or more direct data items, those items get no LEOs here.
                foreach (GeometryCombi geoCombi in article.GeometryCombis)
                {
                    try
                    {
                        LEO leo = GetLEO(geoCombi, false);
                        if (leo != null)
                        {
                            dataItems[0].LEOList.Add(leo);
                        }
                    }
                    catch { }
                }
            }

            // Combis holding their own data item geometry are appended after the direct ones.
            // CreateComplexULD sorts the list afterwards.
            foreach (GeometryCombi geoCombi in article.GeometryCombis)
            {
                try
                {
                    DataItem dataItem = GetDataItem(geoCombi, false);
                    if (dataItem != null) { dataItems.Add(dataItem); }
                }
                catch { }
            }

            return dataItems;
        }

        /// <summary>
        /// Gets the language ids of all language dependent informations of the
        /// given object.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static List<int> GetCompleteLanguages(BasicObject input)
        {
            List<int> returnValue = new List<int>();
            // Each id is counted once per appearance as language or translation key, and only ids
            // with the highest count are returned. An info with language 1 and translation 2, plus
            // one with language 1 and translations 2 and 3, give counts 2, 2 and 1 and return 1
            // and 2. No informations give an empty list.
            Dictionary<int, int> dictOccuries = new Dictionary<int, int>();
            foreach (LanguageDependentInformation information in input.LangDepInfos)
            {
                if (dictOccuries.ContainsKey(information.LangID))
                {
                    dictOccuries[information.LangID] = dictOccuries[information.LangID] + 1;
                }
                else
                {
                    dictOccuries[information.LangID] = 1;
                }

                foreach (int tID in information.Translations.Keys)
                {
                    if (dictOccuries.ContainsKey(tID))
                    {
                        dictOccuries[tID] = dictOccuries[tID] + 1;
                    }
                    else
                    {
                        dictOccuries[tID] = 1;
                    }
                }
            }

            int maxValue = 0;
            foreach (int key in dictOccuries.Keys)
            {
                if (dictOccuries[key] > maxValue) maxValue = dictOccuries[key];
            }

            foreach (int key in dictOccuries.Keys)
            {
                if (dictOccuries[key] == maxValue) returnValue.Add(key);
            }

            return returnValue;
        }

        /// <summary>
        /// Gets all language ids of existing LanguageDependentInformations.
        /// </summary>
        /// <param name="obj">BasicObject.</param>
        /// <param name="recursive">whether to look for LanguageDependentInformations recursive.</param>
        /// <returns>List of language ids.</returns>
        public static List<int> GetAllLanguageIds(BasicObject obj, bool recursive)
        {
            // The dictionary is used as a set; key and value are the same id.
            Dictionary<int, int> languageIds = new Dictionary<int, int>();
            GetAllLanguageIds(obj, recursive, ref languageIds);
            if (languageIds == null) return new List<int> { };

            return new List<int> (languageIds.Keys);
        }

        /// <summary>
        /// Gets all language ids of existing LanguageDependentInformations.
        /// </summary>
        /// <param name="obj">BasicObject.</param>
        /// <returns>List of language ids.</returns>
        public static List<int> GetAllLanguageIds(BasicObject obj)
        {
            // Only the object's own informations are read, not those of its sub nodes.
            return GetAllLanguageIds(obj, false);
        }

        /// <summary>
        /// Recursive method to get first level or all language ids of existing 
        /// LanguageDependentInformations.
        /// </summary>
        /// <param name="obj">Basic object.</param>
        /// <param name="recursive">whether to get all lanaguge ids including 
        /// language ids from sub nodes or just for current node.</param>
        /// <param name="languageIds">Dictionary of language ids as reference variable.</param>
        private static void GetAllLanguageIds(BasicObject obj, bool recursive, ref Dictionary<int, int> languageIds)
        {
            if (obj == null) return;
            if (languageIds == null) languageIds = new Dictionary<int, int>();
            // A Group's language informations are read from its content list instead of its
            // LangDepInfos.
            if (obj is Group)
            {
                Group grp = (Group)obj;
                foreach (NumberedObject num in grp.ContentList)
                {
                    if (num.Content is LanguageDependentInformation)
                    {
                        LanguageDependentInformation info = (LanguageDependentInformation)num.Content;
                        languageIds[info.LangID] = info.LangID;
                        foreach (KeyValuePair<int, string> trans in info.Translations)
                        {
                            languageIds[trans.Key] = trans.Key;
                        }
                    }
                }
            }
            else
            {
                foreach (LanguageDependentInformation info in obj.LangDepInfos)
                {
                    languageIds[info.LangID] = info.LangID;
                    foreach (KeyValuePair<int, string> trans in info.Translations)
                    {
                        languageIds[trans.Key] = trans.Key;
                    }
                }
            }

            if (recursive)
            {
                // Sub nodes that are not BasicObject are skipped.
                foreach (object subObj in obj.GetSubNodes())
                {
                    if (subObj is BasicObject)
                    {
                        GetAllLanguageIds((BasicObject)subObj, true, ref languageIds);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new unified luminaire data object using the given file
        /// containing the zipped uld.
        /// </summary>
        /// <param name="uldFileObject">The file object, containing the zipped uld.</param>
        /// <returns>The created unified luminaire data object.</returns>
        private static IProductDisp6 CreateUldFromFileContent(File uldFileObject)
        {
            // create an uld object which then can be filled with the luminaire data techniques
            // new uld object


            ULDCreatorClass uldCreator = new ULDCreatorClass();
            // The caller checks that BinaryContent is not null.
            object fileContent = uldFileObject.BinaryContent;
            return (IProductDisp6)uldCreator.CreateFromSafearray(ref fileContent);
        }

        /// <summary>
        /// Returns the leo geometry values of the given data items as dictionary.
        /// </summary>
        /// <param name="dataItems">The data items.</param>
        /// <param name="leoValuesResult">The optional leo geometry values result.</param>
        /// <returns>Dictionary with leo name as key and leo geometry as value.</returns>
        private static Dictionary<string, LeoGeometryValues> GetLeoGeometryValues(List<IDataItemDisp8> dataItems, Dictionary<string, LeoGeometryValues> leoValuesResult = null)
        {
            // The dictionary is shared across the recursion, so a LEO name keeps the values of its
            // first occurrence. An item's own LEOs come before those of its sub data items, and
            // those before its next sibling.
            if (leoValuesResult == null)
                leoValuesResult = new Dictionary<string, LeoGeometryValues>();

            for (int i = 0; i < dataItems.Count(); i++)
            {
                IDataItemDisp8 uldDataItem = dataItems[i];
                Dictionary<string, LeoGeometryValues> dataItemLeoGeometryValues = GetLeoGeometryValues(uldDataItem);

                foreach (KeyValuePair<string, LeoGeometryValues> leoValue in dataItemLeoGeometryValues)
                {
                    if (!leoValuesResult.ContainsKey(leoValue.Key))
                        leoValuesResult.Add(leoValue.Key, leoValue.Value);
                }

                // Aufruf für alle Unter-DataItems
                if (uldDataItem.NrDataItems > 0)
                {
                    List<IDataItemDisp8> subDataItems = new List<IDataItemDisp8>();
                    for (int childDiIndex = 0; childDiIndex < uldDataItem.NrDataItems; childDiIndex++)
                    {
                        subDataItems.Add((IDataItemDisp8)uldDataItem.get_DataItem(childDiIndex));
                    }

                    GetLeoGeometryValues(subDataItems, leoValuesResult);
                }
            }

            return leoValuesResult;
        }

        /// <summary>
        /// Returns the leo geometry values of the given data item as dictionary.
        /// </summary>
        /// <param name="uldDataItem">The uld data item.</param>
        /// <returns>Dictionary with leo name as key and leo geometry as value.</returns>
        private static Dictionary<string, LeoGeometryValues> GetLeoGeometryValues(IDataItemDisp8 uldDataItem)
        {
            var leoValues = new Dictionary<string, LeoGeometryValues>();

            for (int i = 0; i < uldDataItem.NrLightEmittingObj; i++)
            {
                ILightEmittingObjDisp8 leo = (ILightEmittingObjDisp8)uldDataItem.get_LightEmittingObj(i);
                var value = new LeoGeometryValues(leo.Name)
                {
                    Shape2DId = leo.Shape2D == 0 ? 2 : leo.Shape2D,
                    Size = ((object[])leo.Size).Cast<double>().ToArray(),
                    Position = ((object[])leo.Position).Cast<double>().ToArray(),
                    Rotation = ((object[])leo.Rotation).Cast<double>().ToArray()
                };

                // Dictionary.Add throws when one data item holds two LEOs of the same name.
                leoValues.Add(value.LeoName, value);
            }

            return leoValues;
        }

        private static Dictionary<string, LeoGeometryValues> GetLeoGeometryValuesFromM3D(File m3DFile)
        {
            Dictionary<string, LeoGeometryValues> leoResult = new Dictionary<string, LeoGeometryValues>();

            // With the toolbox off, no model is read and the result is empty, so
            // OverrideLeoGeometryValues finds no model values.
            if (!UseM3DToolBox)
                return leoResult;

            M3DToolBox.IM3DDescr3 m3DDescEdit = new M3DToolBox.M3DDescr();
            object m3DContent = m3DFile.BinaryContent;
            m3DDescEdit.LoadSafeArray(ref m3DContent);
            var descriptions = (M3DToolBox.IStaticCollection)m3DDescEdit.LEODescrs;
            var leoDescriptions = descriptions.OfType<M3DToolBox.ILEODescr>().ToList();
            ReadLeoValuesFromModel(leoDescriptions, leoResult);
            return leoResult;
        }

        private static Dictionary<string, LeoGeometryValues> GetLeoGeometryValuesFromM4D(File m4DFile, string dataItemFilter = null)
        {
            Dictionary<string, LeoGeometryValues> leoResult = new Dictionary<string, LeoGeometryValues>();

            if (!UseM3DToolBox)
                return leoResult;

            M3DToolBox.M4DDescr m4DDescrEdit = new M3DToolBox.M4DDescr();
            object m4DContent = m4DFile.BinaryContent;
            m4DDescrEdit.LoadSafeArray(ref m4DContent);
            var dataItems = ((M3DToolBox.IStaticCollection)m4DDescrEdit.DataItemDescrs).OfType<M3DToolBox.IDataItemDescr3>();
            // A null or empty filter takes the LEOs of all data items of the model.
            if (!string.IsNullOrEmpty(dataItemFilter))
            {
                dataItems = dataItems.Where(di => di.Name == dataItemFilter);
            }
            var leoDescriptions = new List<M3DToolBox.ILEODescr>();

            foreach (var di in dataItems)
            {
                var descriptions = (M3DToolBox.IStaticCollection)di.LEODescrs;
                var leoDescriptionsTemp = descriptions.OfType<M3DToolBox.ILEODescr>();
                leoDescriptions.AddRange(leoDescriptionsTemp);
            }

            ReadLeoValuesFromModel(leoDescriptions, leoResult);
            return leoResult;
        }

        private static void ReadLeoValuesFromModel(List<M3DToolBox.ILEODescr> modelLeoDescriptions, Dictionary<string, LeoGeometryValues> leoValues)
        {
            foreach (var leo in modelLeoDescriptions)
            {
                var value = new LeoGeometryValues(leo.Name) { Shape2DId = leo.Shape2D == 0 ? 2 : leo.Shape2D, Size = ((object[])leo.Size).Cast<double>().ToArray(), Position = ((object[])leo.Position).Cast<double>().ToArray(), Rotation = ((object[])leo.Rotation).Cast<double>().ToArray() };
                var leoName = value.LeoName;
                // The first LEO of a name wins; later ones with that name are logged and ignored.
                if (!leoValues.ContainsKey(leoName))
                {
                    leoValues.Add(leoName, value);
                }
                else
                {
                    var msg = "Model with ambiguous leo names: " + value.LeoName;
                    WriteUldLog(ErrorClass.Warning, msg, new InvalidOperationException(), leo);
                }
            }
        }

        private static void OverrideLeoGeometryValues(Dictionary<ILightEmittingObjDisp8, LEO> leoAssignments, Dictionary<string, LeoGeometryValues> leoGeometryValuesFromModel)
        {
            foreach (var leoAssignment in leoAssignments)
            {
                // Any other enum value leaves the LEO as the photometry and the model corrections
                // set it.
                if (leoAssignment.Value.LightEmittingSurface.OverrideModelGeometryEnum == StructureEnums.OverrideModelGeometryEnum.UseModelGeometry)
                {
                    // Abwärtskompatibilität
                    // Model Leo geometry values are used if M3D-Geometry-Values were defined
                    SetLeoShapeAndSize(leoAssignment.Key, leoGeometryValuesFromModel);
                    // This replaces the shape taken from the model, so only the size is kept from
                    // the model.
                    leoAssignment.Key.Shape2D = leoAssignment.Value.LightEmittingSurface.Shape2D;
                }
                else if (leoAssignment.Value.LightEmittingSurface.OverrideModelGeometryEnum == StructureEnums.OverrideModelGeometryEnum.OverrideModelGeometry)
                {
                    // new geometry for leo
                    SetLeoShapeAndSizeFromStructureLeo(leoAssignment);
                    SetLeoPositionFromStructureLeo(leoAssignment);
                    SetLeoRotationFromStructureLeo(leoAssignment);
                    leoAssignment.Key.Shape2D = leoAssignment.Value.LightEmittingSurface.Shape2D;
                }
            }
        }

        private static void OverrideDataItemGeometryValues(DataItem structureDataItem, IDataItemDisp8 uldDataItem)
        {
            // Untersuchungen haben gezeigt, dass die ersten 3 Werte die Geometrie der DataItem zugewiesen 
            // zu bekommen scheinen. Daher hier die Shape3D
            uldDataItem.Shape3D = structureDataItem.Geo.Shape3D;
            // Shape and size of every ULD data item come only from the structure's data item
            // geometry.
            uldDataItem.Size = new object[] { structureDataItem.Geo.SizeX, structureDataItem.Geo.SizeY, structureDataItem.Geo.SizeZ};
        }

        private static void SetLeoPositionFromStructureLeo(KeyValuePair<ILightEmittingObjDisp8, LEO> leoAssignment)
        {
            // A missing modifier gives 0 on that axis. Only ModZ with a displacement of 0.1 gives
            // (0, 0, 0.1).
            leoAssignment.Key.Position = new object[] { leoAssignment.Value.LightEmittingSurface.ModX != null ? leoAssignment.Value.LightEmittingSurface.ModX.Displacement : 0d,
                                                        leoAssignment.Value.LightEmittingSurface.ModY != null ? leoAssignment.Value.LightEmittingSurface.ModY.Displacement : 0d,
                                                        leoAssignment.Value.LightEmittingSurface.ModZ != null ? leoAssignment.Value.LightEmittingSurface.ModZ.Displacement : 0d};
        }

        private static void SetLeoShapeAndSizeFromStructureLeo(KeyValuePair<ILightEmittingObjDisp8, LEO> leoAssignment)
        {
            // shape and size can only be set by the model geometry and the structure leo value
            leoAssignment.Key.Shape2D = leoAssignment.Value.LightEmittingSurface.Shape2D;

            object[] leoSize = new object[] { leoAssignment.Value.LightEmittingSurface.SizeX, leoAssignment.Value.LightEmittingSurface.SizeY, leoAssignment.Value.LightEmittingSurface.SizeZ };
            // An invalid size leaves the size set earlier by the photometry or the model.
            // Cast<double> only unboxes, so each value must be a boxed double.
            if (IsValidLeoSize(leoSize.Cast<double>().ToArray()))
            {
                leoAssignment.Key.Size = leoSize;
            }
        }

        private static void SetLeoRotationFromStructureLeo(KeyValuePair<ILightEmittingObjDisp8, LEO> leoAssignment)
        {
            leoAssignment.Key.Rotation = new object[] {leoAssignment.Value.LightEmittingSurface.ModX != null ? leoAssignment.Value.LightEmittingSurface.ModX.BasicAngle : 0d,
                                                       leoAssignment.Value.LightEmittingSurface.ModY != null ? leoAssignment.Value.LightEmittingSurface.ModY.BasicAngle : 0d,
                                                       leoAssignment.Value.LightEmittingSurface.ModZ != null ? leoAssignment.Value.LightEmittingSurface.ModZ.BasicAngle : 0d };
        }

        private static void SetLeoShapeAndSize(ILightEmittingObjDisp8 leo, Dictionary<string, LeoGeometryValues> leoGeometryValues)
        {
            // no model leo found
            if (!leoGeometryValues.ContainsKey(leo.Name))
                return;

            var modelGeo = leoGeometryValues[leo.Name];

            // apply size from model
            leo.Shape2D = modelGeo.Shape2DId;
            if (IsValidLeoSize(modelGeo.Size))
            {
                leo.Size = modelGeo.Size.Cast<object>().ToArray();
            }
        }


        private static void CorrectLeoSizesAndRotationM4D(Dictionary<ILightEmittingObjDisp8, LEO> leoAssignments, File m4DFile)
        {
            // This collects the LEOs of every data item in the M4D, not only the one being built.
            M3DToolBox.M4DDescr m4DDescrEdit = new M3DToolBox.M4DDescr();
            object m4DContent = m4DFile.BinaryContent;
            m4DDescrEdit.LoadSafeArray(ref m4DContent);
            var dataItemDescriptions = (M3DToolBox.IStaticCollection)m4DDescrEdit.DataItemDescrs;
            var leoDescriptions = new List<M3DToolBox.ILEODescr>();
            foreach (var dataItemDescr in dataItemDescriptions)
            {
                var dataItemDescrTemp = (M3DToolBox.IDataItemDescr3)dataItemDescr;
                var descriptions = (M3DToolBox.IStaticCollection)dataItemDescrTemp.LEODescrs;
                var leoDescriptionsTemp = descriptions.OfType<M3DToolBox.ILEODescr>();
                leoDescriptions.AddRange(leoDescriptionsTemp);
            }

            // With several LEOs, each is matched to the first model LEO of the same name. A LEO
            // without a match keeps its values.
            if (leoAssignments.Count > 1)
            {
                foreach (var leoAssignment in leoAssignments)
                {
                    var useModelGeometryEnum = leoAssignment.Value.LightEmittingSurface.OverrideModelGeometryEnum == StructureEnums.OverrideModelGeometryEnum.UseModelGeometry;
                    var leoNameExistsInModel = leoDescriptions.Any(l => l.Name.Equals(leoAssignment.Key.Name));

                    if (useModelGeometryEnum)
                    {
                        if (leoNameExistsInModel)
                        {
                            var leoDescr = leoDescriptions.First(l => l.Name.Equals(leoAssignment.Key.Name));
                            if (HasLeoValidSize(leoDescr))
                            {
                                leoAssignment.Key.Size = leoDescr.Size;
                            }
                            else
                            {
                                // get size from leo photometry
                                var ldcSize = GetLeoSizeFromLdc(leoAssignment.Value);
                                if (IsValidLeoSize(ldcSize))
                                {
                                    leoAssignment.Key.Size = ldcSize.Cast<object>().ToArray();
                                }
                            }
                            // The model rotation is applied even when the size came from the
                            // photometry.
                            leoAssignment.Key.Rotation = leoDescr.Rotation;
                        }
                    }
                }
            }
            else
            {
                // The caller passes at least one assignment.
                var leoAssignment = leoAssignments.First();
                if (leoAssignment.Value.LightEmittingSurface.OverrideModelGeometryEnum == StructureEnums.OverrideModelGeometryEnum.UseModelGeometry)
                {
                    // A single LEO takes the first LEO of the model, whatever its name. The model
                    // must hold at least one LEO, or First throws.
                    var leoDescr = leoDescriptions.First();
                    if (HasLeoValidSize(leoDescr))
                    {
                        leoAssignment.Key.Size = leoDescr.Size;
                    }
                    else
                    {
                        // get size from leo photometry
                        var ldcSize = GetLeoSizeFromLdc(leoAssignment.Value);
                        if (IsValidLeoSize(ldcSize))
                        {
                            leoAssignment.Key.Size = ldcSize.Cast<object>().ToArray();
                        }
                    }
                    leoAssignment.Key.Rotation = leoDescr.Rotation;
                }
            }
        }

        private static void CorrectLeoSizesAndRotationM3D(Dictionary<ILightEmittingObjDisp8, LEO> leoAssignments, File m3DFile)
        {
            M3DToolBox.IM3DDescr3 m3DDescEdit = new M3DToolBox.M3DDescr();
            object m3DContent = m3DFile.BinaryContent;
            m3DDescEdit.LoadSafeArray(ref m3DContent);
            var descriptions = (M3DToolBox.IStaticCollection)m3DDescEdit.LEODescrs;
            var leoDescriptions = descriptions.OfType<M3DToolBox.ILEODescr>().ToList();

            // When several model LEOs share a name, the last one processed sets the values.
            foreach (var leoDescr in leoDescriptions)
            {
                if (leoAssignments.Any(l => l.Key.Name.Equals(leoDescr.Name)))
                {
                    var leoAssignment = leoAssignments.First(l => l.Key.Name.Equals(leoDescr.Name));
                    if (leoAssignment.Value.LightEmittingSurface.OverrideModelGeometryEnum == StructureEnums.OverrideModelGeometryEnum.UseModelGeometry)
                    {
                        if (HasLeoValidSize(leoDescr))
                        {
                            leoAssignment.Key.Size = leoDescr.Size;
                        }
                        else
                        {
                            // get size from leo photometry
                            var ldcSize = GetLeoSizeFromLdc(leoAssignment.Value);
                            if (IsValidLeoSize(ldcSize))
                            {
                                leoAssignment.Key.Size = ldcSize.Cast<object>().ToArray();
                            }
                        }
                        leoAssignment.Key.Rotation = leoDescr.Rotation;
                    }
                }
            }
        }

        private static double[] GetLeoSizeFromLdc(LEO leo)
        {
            ILightEmittingObjDisp8 ldcLeo = new LightEmittingObjClass();
            // The size is read from the surface's own LDC, which must be set, not from the
            // photometry chosen for the equipment.
            object ldcContent = leo.LightEmittingSurface.LDC.BinaryContent;
            ldcLeo.LoadFromSafearray(ref ldcContent);
            return ((object[])ldcLeo.Size).Cast<double>().ToArray();
        }

        private static bool HasLeoValidSize(M3DToolBox.ILEODescr leoDescr)
        {
            try
            {
                // Cast<double> only unboxes. Anything other than boxed doubles throws
                // InvalidCastException, which is logged and counts as an invalid size.
                object[] objSize = leoDescr.Size;
                double[] size = objSize.Cast<double>().ToArray();
                return IsValidLeoSize(size);
            }
            catch (Exception e)
            {
                WriteUldLog(ErrorClass.Warning, "Invalid leo size.", e, leoDescr);
                return false;
            }
        }

        private static bool IsValidLeoSize(double[] size)
        {
            // At most one value may be zero: (0.6, 0.2, 0) is valid, while (0.6, 0, 0) and null
            // are not.
            return size != null && size.Count(val => val.Equals(0d)) <= 1;
        }

        /// <summary>
        /// Adds the given filter with the given spectrum to the product and the given
        /// leo in filter optional collection leo filter 
        /// </summary> 
        /// <param name="product">Product</param> 
        /// <param name="leo">leo</param>
        /// <param name="filterObj">filterObj</param> 
        private static void AddFilter(ref IProductDisp6 product, ref ILightEmittingObjDisp8 leo, Filter filterObj)
        {
            // get spectrum for filter from filter object
            CSpectrumUtilities.CSpectrum spectrumFilter = new CSpectrumUtilities.CSpectrum(filterObj.SpectrumRef.Content, filterObj.SpectrumRef.Label);

            if (spectrumFilter.DataPairCount < 81)
            {
                spectrumFilter = spectrumFilter.Interpolate();
            }

            // The controller is created with the first filter of a product and is shared by all
            // later ones.
            if (product.FilterController == null)
            {
                product.FilterController = new FilterControllerClass();
            }

            _SPECTRUM filterSpectrumU = new _SPECTRUM();
            filterSpectrumU.Values = spectrumFilter.ConvertToULDValues().m_arrdIntensities;
            filterSpectrumU.Type = tagSpectrumType.SPTYPE_POINTS_FLOAT;

            FilterObj filterObjectU = new FilterObjClass();

            filterObjectU.ID = filterObj.ID;

            if (filterObj.SpectrumRef != null) filterObjectU.SpectrumName = filterObj.SpectrumRef.Label;

            // Failures while setting the name or number are logged only; the filter is still
            // added.
            try
            {
                if (filterObj.Name != null && !string.IsNullOrEmpty(filterObj.Name.Content))
                {
                    filterObjectU.set_ArticleName(0, filterObj.Name.Content);

                    if (filterObj.Name.Translations != null)
                    {
                        // add translations if available
                        foreach (int languageCode in filterObj.Name.Translations.Keys)
                        {
                            if (!string.IsNullOrEmpty(filterObj.GetName(languageCode)))
                            {
                                // Language codes are narrowed to short for the ULD call.
                                filterObjectU.set_ArticleName((short)languageCode, filterObj.GetName(languageCode));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteUldLog(ErrorClass.Warning, "Unable to set filter name", e, filterObj);
            }

            try
            {
                if (filterObj.Number != null && !string.IsNullOrEmpty(filterObj.Number.Content))
                {
                    filterObjectU.set_ArticleNo(0, filterObj.Number.Content);
                
                    if (filterObj.Number.Translations != null)
                    {
                        // add translations if available
                        foreach (int languageCode in filterObj.Number.Translations.Keys)
                        {
                            if (!string.IsNullOrEmpty(filterObj.GetNumber(languageCode)))
                            {
                                filterObjectU.set_ArticleNo((short)languageCode, filterObj.GetNumber(languageCode));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteUldLog(ErrorClass.Warning, "Unable to set filter number", e, filterObj);
            }

            // set filter spectrum
            filterObjectU.put_Spectrum(filterSpectrumU);

            // add filter to product
            IFilterControllerDisp fController = (IFilterControllerDisp)product.FilterController;
            
            // check if filter object id already exists -> otherwise it will be added twice
            bool filterObjIdExists = false;

            // If a filter with this ID is already present, the first object stays and the one
            // built here is discarded, names and spectrum included. A filter shared by several
            // LEOs is therefore stored once.
            for (int i = 0; i < fController.NrFilterObj; i++)
            {
                FilterObj fObj = (FilterObj)fController.get_FilterObj(i);
                if (fObj.ID == filterObjectU.ID)
                {
                    filterObjIdExists = true;
                }
            }

            if (!filterObjIdExists)
            {
                fController.AddFilterObj(filterObjectU);
            }
            
            IFilterRelationObjDisp filterRelationU = new FilterRelationObjClass();
            bool filterRelationIdsExists = false;
            IFilterRelationObjDisp iFilterRelObj = null;
            
            // check if filter script relation object id already exists -> otherwise it will be added twice
            for (int i = 0; i < fController.NrFilterRelationObj; i++)
            {
                iFilterRelObj = (IFilterRelationObjDisp)fController.get_FilterRelationObj(i);

                // There is one relation per LEO id, and each further filter of the same LEO is
                // appended to it. The break keeps iFilterRelObj on the matching relation. This
                // relies on LEO ids being unique in the product.
                if (iFilterRelObj.LeoID == leo.ID)
                {
                    filterRelationIdsExists = true;
                    break;
                }
            }

            if (!filterRelationIdsExists)
            { 
                // With two relations present, the new one gets ID 3.
                filterRelationU.ID = fController.NrFilterRelationObj + 1;
                filterRelationU.LeoID = leo.ID;
                filterRelationU.AddFilterObjID(filterObjectU.ID);
                fController.AddFilterRelationObj(filterRelationU);
            }
            else
            {
                iFilterRelObj.AddFilterObjID(filterObjectU.ID);
            }
        }

        /// <summary>
        /// Checks whether the given article contains lum-search-photometry.
        /// </summary>
        /// <param name="article">The article that is checked for lum-search-photometry.</param>
        /// <returns>If the article is a lum-search-article true, otherwise false</returns>
        public static bool IsLUMsearchArticle(Structure.Article article)
        {
            // Any exception gives false, so the article is then treated as having no LUMsearch
            // photometry.
            try
            {
                if (article == null) return false;
                List<Structure.DataItem> dataItems = Structure.ULDEngine.GetDataItems(article);
                if (dataItems != null && dataItems.Count > 0)
                {
                    foreach (Structure.DataItem dataItem in dataItems)
                    {
                        if (dataItem.LEOList != null && dataItem.LEOList.Count > 0)
                        {
                            foreach (Structure.LEO leo in dataItem.LEOList)
                            {
                                if (IsLUMsearchLEO(leo)) return true;
                            }
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Checks wheter the light emitting object (leo) contais lum-search-photometry.
        /// </summary>
        /// <param name="leo">The structure object, which shoulds be checked for lum-search-photometry.</param>
        /// <returns>true, if the leo is a lum-search-leo, otherwise false.</returns>
        public static bool IsLUMsearchLEO(Structure.LEO leo)
        {
            try
            {
                if (leo != null && leo.LightEmittingSurface != null)
                {
                    // Only a photometry file named exactly "empty", compared case-sensitively,
                    // marks a LUMsearch LEO. A null file name throws and gives false.
                    if (leo.LightEmittingSurface.LDC != null)
                    {
                        // korrekte erkennung fuer LUM-search-photmetrie
                        if (leo.LightEmittingSurface.LDC.FileName.Equals("empty")) return true;
                    }
                }
            }
            catch { }

            return false;
        }
        /// <summary>
        /// Checkts if the given file object is a photometry file with relation
        /// to lum-search-photometry.
        /// </summary>
        /// <param name="photometryFile">The file to check.</param>
        /// <returns>true, if the file object is a lum-search-photometry-file, otherwise false.</returns>
        public static bool IsLUMsearchPhotometryFile(Structure.File photometryFile)
        {
            try
            {
                // A file without infos, or with none of the LumSearchRelevant type, gives false.
                if (photometryFile != null && photometryFile.Infos != null && photometryFile.Infos.Count >= 1)
                {
                    foreach (Structure.Information information in photometryFile.Infos)
                    {
                        // 46 = lum-search relevant				
                        if (information.InformationTypeID == (int)StructureEnums.InformationTypes.LumSearchRelevant)
                            return true;
                    }

                    return false;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Creates the uld and sends it to the hub with selected articles as default equip.
        /// </summary>
        /// <param name="luminaire"></param>
        /// <param name="selectedEquipment"></param>
        public static void CreateULDAndSendToProjectWithSelectedEquipment(Article luminaire, Equipment selectedEquipment)
        {
            // The selected equipment gets sort no 0 and all others 1, so GetDataItemEquipments
            // lists it first and it becomes the default. Matching is by ID. The new sort numbers
            // stay on the article's equipments.
            bool foundSelectedEquip = false;
            foreach (var equipment in luminaire.GetEquipments())
            {
                if (equipment.ID == selectedEquipment.ID)
                {
                    equipment.SortNo = 0;
                    foundSelectedEquip = true;
                }
                else
                {
                    equipment.SortNo = 1;
                }
            }

            if (!foundSelectedEquip)
            {
                WriteUldLog(ErrorClass.Warning, "Unable to create set default equipment.", new Exception("Selected equipment is not part of article."), luminaire);
                return;
            }

            // bei der temp nummer muss der Index der Equipment-Variante mit einfließen
            // ansonsten werden die ungewählten Varianten aus DIALux entfernt.
            // => d.h. es bleibt dann nur die gewählte Variante über alle anderen
            // gesetzt wurden ihr sort-no 1 zugewiesen
            luminaire.ID = luminaire.ID ^ selectedEquipment.GetHashCode();

            // CreateComplexULD copies luminaire.ID, already changed by the XOR above, into the
            // product's ArticleID. The article keeps the changed id afterwards. Applying the same
            // hash value again restores the earlier id.
            CreateULDAndSendToProject(luminaire);
        }

        /// <summary>
        /// Creates the uld and sends it to the hub.
        /// </summary>
        /// <param name="luminaire">The luminaire article.</param>
        public static void CreateULDAndSendToProject(Article luminaire)
        {
            // LUMsearch articles are logged and never sent.
            if (IsLUMsearchArticle(luminaire))
            {
                WriteUldLog(ErrorClass.Warning, "Unable to create and/or send ULD.", new Exception("Article has LUMsearch photometry."), luminaire);
                return;
            }
            
            try
            {
                Dial.Dialux.LuminaireDataTools.ULDCreator uldCreator = new Dial.Dialux.LuminaireDataTools.ULDCreatorClass();                
                uldCreator.Product = CreateComplexULD(luminaire);
                uldCreator.SendToProject();
            }
            catch (Exception e)
            {
                // Already logged
                if (e.Data != null && e.Data.Contains("LOGSTATUS") && (string)e.Data["LOGSTATUS"] == "LOGGED")
                    return;

                // Exceptions that WriteUldLog has already tagged in Data are not logged twice. All
                // exceptions end here and are not rethrown.
                WriteUldLog(ErrorClass.Error, "Unable to create and/or send ULD.", e, luminaire);
            }
        }

        public static void CreateULDAndSendToProject(object luminaire)
        {
            try
            {
                // Anything that is not an Article is ignored without a log entry.
                if (luminaire != null && luminaire is Structure.Article)
                {
                    if (IsLUMsearchArticle((Structure.Article)luminaire))
                    {
                        WriteUldLog(ErrorClass.Error, "Unable to create and/or send ULD.", new Exception("Article has LUMsearch photometry."), luminaire);
                        return;
                    }

                    CreateULDAndSendToProject((Structure.Article)luminaire);
                }
            }
            catch (Exception e)
            {
                // Already logged
                if (e.Data != null && e.Data.Contains("LOGSTATUS") && (string)e.Data["LOGSTATUS"] == "LOGGED")
                    return;

                WriteUldLog(ErrorClass.Error, "Unable to create and/or send ULD.", e, luminaire);
            }
        }

        internal static byte[] CreateULDAndReturnSafearray(Article luminaire)
        {
            try
            {
                if (IsLUMsearchArticle(luminaire))
                {
                    WriteUldLog(ErrorClass.Warning, "Unable to create and/or send ULD.", new Exception("Article has LUMsearch photometry."), luminaire);
                    return null;
                }

                Dial.Dialux.LuminaireDataTools.ULDCreator uldCreator = new Dial.Dialux.LuminaireDataTools.ULDCreatorClass();
                uldCreator.Product = CreateComplexULD(luminaire);
                // This returns null on LUMsearch photometry or any failure, so callers must handle
                // null.
                return (byte[])((IProductDisp6)uldCreator.Product).SaveSafeArray();
            }
            catch (Exception e)
            {
                // Already logged
                if (e.Data != null && e.Data.Contains("LOGSTATUS") && (string)e.Data["LOGSTATUS"] == "LOGGED")
                    return null;

                WriteUldLog(ErrorClass.Error, "Unable to create and/or send ULD.", e, luminaire);
                return null;
            }
        }

        /// <summary>
        /// Creates a test uld and sends it to the hub.
        /// </summary>
        /// <param name="luminaire">The luminaire article.</param>
        public static void CreateTestULDAndSendToProject(Article luminaire)
        {
            if (IsLUMsearchArticle(luminaire))
            {
                WriteUldLog(ErrorClass.Warning, "Unable to create and/or send ULD.", new Exception("Article has LUMsearch photometry."), luminaire);
                return;
            }
            
            // get id used last time
            int testID = ToolSettingsAccess.GetOptionSave<Int32>("TestID", -1);

            // compare the date of the last test uld and the actual date
            DateTime lastULDTest = ToolSettingsAccess.GetOptionSave<DateTime>("LastLuminaireTest", DateTime.Now);

            // decrease id if date is adeqate the actual date, set new id (-1) if it's not the case
            if (lastULDTest.Date < DateTime.Now.Date)
            {
                // The first test of a day uses -1 and each later test that day one less: -1, -2,
                // -3. With nothing stored, the date defaults to today and the id to -1, so the
                // first test gives -2.
                testID = -1;
            }
            else
            {
                testID -= 1;
            }

            // save settings
            try
            {
                // Settings are saved before the ULD is built, so a failed build still uses up the
                // id. A failed save is logged and the test goes on.
                Structure.ToolSettingsAccess.SetOption("LastLuminaireTest", DateTime.Now);
                Structure.ToolSettingsAccess.SetOption("TestID", testID);
                Structure.ToolSettingsAccess.SaveSettings();
            }
            catch (Exception e)
            {
                WriteUldLog(ErrorClass.Error, "Unable to create and/or send a Test-ULD.", e, luminaire);
            }

            // update id in uld
            Dial.Dialux.LuminaireDataTools.ULDCreator u = new ULDCreatorClass();
            try
            {
                // The test id then replaces the article id that CreateComplexULD set.
                u.Product = CreateComplexULD(luminaire);
                ((Dial.Dialux.UnifiedLuminaireData.IProduct5)u.Product).ArticleID = testID;
            }
            catch (Exception e)
            {
                WriteUldLog(ErrorClass.Error, "Unable to create and/or send ULD.", e, luminaire);
                return;
            }
            
            // send uld
            u.SendToProject();

            // test code
            Console.WriteLine(testID);
        }

        /// <summary>
        /// Test the method CreateComplexULD with the given luminaire.
        /// </summary>
        /// <param name="luminaire">Luminaire-object which was created by the Structure-interface.</param>
        /// <returns>true, if the uld is created successful, otherwise false.</returns>
        public static bool TestULD(Article luminaire)
        {
            if (IsLUMsearchArticle(luminaire))
            {
                WriteUldLog(ErrorClass.Warning, "Unable to create and/or send ULD.", new Exception("Article has LUMsearch photometry."), luminaire);
                return false;
            }
            
            // update id in uld
            try
            {
                // The product is built but never sent; true only means CreateComplexULD did not
                // throw.
                Dial.Dialux.LuminaireDataTools.ULDCreator u = new ULDCreatorClass();
                u.Product = CreateComplexULD(luminaire);
                return true;
            }
            catch (Exception e)
            {
                // Already logged
                if (e.Data != null && e.Data.Contains("LOGSTATUS") && (string)e.Data["LOGSTATUS"] == "LOGGED")
                    return false;

                WriteUldLog(ErrorClass.Error, "Unable to create and/or send a Test-ULD.", e, luminaire);

                return false;
            }
        }

        public static void CreateULDAndSaveToDatabase(Article luminaire, string manufacturer)
        {
            // There is no LUMsearch check and no catch here, so exceptions reach the caller.
            Dial.Dialux.LuminaireDataTools.ULDCreator u = new ULDCreatorClass();
            u.Product = CreateComplexULD(luminaire);
            u.SaveToDatabase(manufacturer, 0, 0);
        }

        public static void CreateULDAndSendToUserDatabase(Article luminaire)
        {
            if (IsLUMsearchArticle(luminaire))
            {
                WriteUldLog(ErrorClass.Warning, "Unable to create and/or send ULD.", new Exception("Article has LUMsearch photometry."), luminaire);
                return;
            }

            // Exceptions from building or sending reach the caller.
            Dial.Dialux.LuminaireDataTools.ULDCreator u = new ULDCreatorClass();
            u.Product = CreateComplexULD(luminaire);
            u.SendToUserDatabase();
        }

        public static void CreateULDAndSaveToFile(Article luminaire, string fileName)
        {
            if (IsLUMsearchArticle(luminaire))
            {
                WriteUldLog(ErrorClass.Warning, "Unable to create and/or send ULD.", new Exception("Article has LUMsearch photometry."), luminaire);
                return;
            }

            // Exceptions from building or saving reach the caller.
            Dial.Dialux.LuminaireDataTools.ULDCreator u = new ULDCreatorClass();
            u.Product = CreateComplexULD(luminaire);
            u.SaveULD(fileName);
        }

        static File GetModuleLDC(Module module)
        {
            File ldcFile = null;
            if (module == null) return null;

            int LDC_Found = 0;

            // A photometric geometry of the module with an LDC wins over anything found in the
            // channels.
            foreach (Geometry geo in module.Geometries)
            {
                if (geo is PhotometricGeometry)
                {
                    if (((PhotometricGeometry)geo).LDC != null)
                    {
                        return ((PhotometricGeometry)geo).LDC;
                    }
                }
            }

            // This counts one per equipment with photometry in a channel, after which that
            // channel's loop stops, and one per lamp with photometry. The last file found is
            // returned only when the count equals the number of channels. Three channels, each
            // with an equipment file, give 3 and return the third file. A module without channels
            // gives null.
            foreach (Channel chan in module.Channels)
            {
                foreach (Geometry geo in chan.Geometries)
                {
                    if (geo is Equipment)
                    {
                        if (((Equipment)geo).PhotometryFile != null)
                        {
                            ldcFile = ((Equipment)geo).PhotometryFile;
                            LDC_Found += 1;
                            break;
                        }
                    }

                    if (geo is LampGeometry)
                    {
                        if (((LampGeometry)geo).PhotometryFile != null)
                        {
                            ldcFile = ((LampGeometry)geo).PhotometryFile;
                            LDC_Found += 1;
                        }
                    }
                }
            }

            if (LDC_Found == module.Channels.Count) return ldcFile;
            return null;
        }

        /// <summary>
        /// Writes an entry to the uldengine work log.
        /// </summary>
        /// <param name="errorClass">Error class of the log entry</param>
        /// <param name="caption">Caption for log entry</param>
        /// <param name="ex">Exception to describe in the log entry</param>
        /// <param name="luminaireStructureObject">Structure object the entry refers to</param>
        private static void WriteUldLog(ErrorClass errorClass, string caption, Exception ex, object luminaireStructureObject)
        {
            // Every failure while logging is swallowed, so logging never throws to the caller.
            try
            {
                // Error classes are compared by enum order, and lower ones are dropped.
                if (errorClass < _minErrorClass)
                    return;

                // Entries are appended to ProductName followed by UldEngine.log, in a DIALux
                // folder under the user's Personal folder that is created if missing.
                string profilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DIALux");
                if (!Directory.Exists(profilePath)) Directory.CreateDirectory(profilePath);
                string path = System.IO.Path.Combine(profilePath, Application.ProductName + "UldEngine.log");

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("----------------------------------------------------------------------");
                sb.AppendLine("Timestamp: " + DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd hh:mm:ss UTC"));
                sb.AppendLine("ApplicationVersion: " + Application.ProductVersion);
                sb.AppendLine("Errorclass: " + errorClass.ToString());
                sb.AppendLine("Caption: " + caption);

                if (luminaireStructureObject != null)
                {
                    if (luminaireStructureObject is Article)
                    {
                        sb.AppendLine("Article: " + (((Article)luminaireStructureObject).InternalIdentifier ?? "<information not available>"));
                    }
                    if (luminaireStructureObject is LampGeometry)
                    {
                        sb.AppendLine("Lamp: " + (((LampGeometry)luminaireStructureObject).GetName(0) ?? "<information not available>"));
                    }
                }

                if (ex != null)
                {
                    sb.AppendLine("Errormessage: " + ex.Message);
                    sb.AppendLine("Source: " + ex.Source);
                    sb.AppendLine("StackTrace: " + ex.StackTrace);
                    sb.AppendLine("MethodeName: " + (ex.TargetSite != null ? ex.TargetSite.Name : "<information not available>"));
                    sb.AppendLine("AssemblyName: " + (ex.TargetSite != null ? ex.TargetSite.Module.Assembly.FullName : "<information not available>"));

                    try
                    {
                        // An assembly without AssemblyFileVersionAttribute throws on index 0, and
                        // the fallback text is written instead.
                        sb.AppendLine("AssemblyFileVersion: " + (ex.TargetSite != null ? ((AssemblyFileVersionAttribute)ex.TargetSite.Module.Assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)[0]).Version : "<information not available>"));
                    }
                    catch { sb.AppendLine("AssemblyFileVersion: " + "<information not available>"); }

                    sb.AppendLine("AssemblyFromGAC: " + (ex.TargetSite != null ? (ex.TargetSite.Module.Assembly.GlobalAssemblyCache.ToString()) : "<information not available>"));
                }

                sb.AppendLine("----------------------------------------------------------------------");
                sb.AppendLine();
                System.IO.File.AppendAllText(path, sb.ToString());

                if (ex != null)
                {
                    // The exception is tagged so callers that catch it again skip a second entry.
                    ex.Data.Add("LOGSTATUS", "LOGGED");
                }
            }
            catch { }
        }
    }
}
