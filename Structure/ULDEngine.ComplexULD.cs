using System;
using System.Collections.Generic;
using System.Linq;

// DIALux interfaces
using Dial.Dialux.UnifiedLuminaireData;

namespace Structure
{
    public static partial class ULDEngine
    {
        /// <summary>
        /// Builds the unified luminaire data of the given luminaire: an article that carries a ULD file is
        /// sent as that file says; otherwise the product gets one data item per data item geometry and
        /// equipment of the article (the default equipment first), each with its light emitting objects
        /// (photometry, position, size, rotation, filters).
        /// </summary>
        /// <param name="luminaire">The luminaire article.</param>
        /// <returns>The product (Dial.Dialux.UnifiedLuminaireData.Product).</returns>
        private static object CreateComplexULD(Article luminaire)
        {
            if (luminaire == null)
                throw new ArgumentNullException("luminaire");

            // A ULD file takes precedence over the whole structure, which is then not read; only
            // the file's article id is replaced.
            if (luminaire.ULDFile != null && luminaire.ULDFile.BinaryContent != null)
            {
                IProductDisp6 uldFromFile = CreateUldFromFileContent(luminaire.ULDFile);
                ((IProduct5)uldFromFile).ArticleID = luminaire.ID;
                return uldFromFile;
            }

            List<DataItem> dataItems = GetDataItems(luminaire);
            // Only an article without any data item geometry is rejected. A data item whose LEOs
            // all lack photometry still gives an empty ULD data item.
            if (dataItems.Count == 0)
                throw new ArgumentException("The luminaire has no data item geometry.");
            dataItems.Sort();

            Product product = new ProductClass();
            product.ArticleID = luminaire.ID;
            IProductDisp6 productDisp = product;

            // model geometry of the whole luminaire (if any)
            Dictionary<string, LeoGeometryValues> modelLeoValues = luminaire.M4D != null
                ? GetLeoGeometryValuesFromM4D(luminaire.M4D)
                : new Dictionary<string, LeoGeometryValues>();

            int leoId = 0;
            foreach (DataItem structureDataItem in dataItems)
            {
                structureDataItem.LEOList.Sort();

                // one data item per equipment, the default equipment (sort no 0) first
                List<Equipment> equipments = GetDataItemEquipments(structureDataItem);
                // A null entry still emits the data item once. Each LEO then takes its main lamp
                // data or the photometry of its surface.
                if (equipments.Count == 0)
                    equipments.Add(null);

                foreach (Equipment equipment in equipments)
                {
                    DataItemClass uldDataItem = new DataItemClass();
                    // The equipment is appended only when there are several, so the ULD data items
                    // of one structure data item get different names.
                    uldDataItem.Name = equipment != null && equipments.Count > 1
                        ? luminaire.GetName(0) + " " + equipment
                        : luminaire.GetName(0);
                    OverrideDataItemGeometryValues(structureDataItem, uldDataItem);

                    Dictionary<ILightEmittingObjDisp8, LEO> leoAssignments = new Dictionary<ILightEmittingObjDisp8, LEO>();
                    foreach (LEO leo in structureDataItem.LEOList)
                    {
                        File ldc = GetLeoPhotometry(leo, equipment);
                        if (ldc == null || ldc.BinaryContent == null)
                        {
                            WriteUldLog(ErrorClass.Warning, "Light emitting object without photometry skipped.", null, luminaire);
                            continue;
                        }

                        LightEmittingObjClass uldLeo = new LightEmittingObjClass();
                        object ldcContent = ldc.BinaryContent;
                        uldLeo.LoadFromSafearray(ref ldcContent);
                        ILightEmittingObjDisp8 leoDisp = uldLeo;
                        // The counter runs across all data items and equipments, so LEO ids are
                        // unique in the product. AddFilter finds a LEO's filter relation by this
                        // id. Two equipments with three LEOs each give ids 1 to 6. A LEO skipped
                        // for missing photometry takes no id.
                        leoDisp.ID = ++leoId;
                        string leoName = leo.LightEmittingSurface.GetName(0);
                        if (!string.IsNullOrEmpty(leoName))
                            leoDisp.Name = leoName;

                        var leoAssignment = new KeyValuePair<ILightEmittingObjDisp8, LEO>(leoDisp, leo);
                        // Position and rotation come from the structure first, so a LEO keeps them
                        // where no model LEO matches.
                        SetLeoPositionFromStructureLeo(leoAssignment);
                        SetLeoRotationFromStructureLeo(leoAssignment);
                        leoAssignments.Add(leoDisp, leo);

                        if (leo.Filter != null && leo.Filter.SpectrumRef != null)
                            AddFilter(ref productDisp, ref leoDisp, leo.Filter);
                        foreach (Filter filterOptional in leo.FilterOptionals)
                        {
                            if (filterOptional.SpectrumRef != null)
                                AddFilter(ref productDisp, ref leoDisp, filterOptional);
                        }

                        uldDataItem.AddLightEmittingObj(uldLeo);
                    }

                    if (leoAssignments.Count > 0)
                    {
                        // sizes and rotations from the 3D model, then the values the structure overrides
                        if (luminaire.M4D != null && UseM3DToolBox)
                            CorrectLeoSizesAndRotationM4D(leoAssignments, luminaire.M4D);
                        else if (structureDataItem.Geo.M3D != null && UseM3DToolBox)
                            CorrectLeoSizesAndRotationM3D(leoAssignments, structureDataItem.Geo.M3D);

                        // The data item's own M3D values replace the luminaire-wide ones. Those
                        // are empty when there is no M4D or the toolbox is off.
                        Dictionary<string, LeoGeometryValues> leoValues = structureDataItem.Geo.M3D != null
                            ? GetLeoGeometryValuesFromM3D(structureDataItem.Geo.M3D)
                            : modelLeoValues;
                        // This runs last, so a surface set to override the model geometry keeps
                        // its own size, position and rotation.
                        OverrideLeoGeometryValues(leoAssignments, leoValues);
                    }

                    product.AddDataItem(uldDataItem);
                }
            }

            return product;
        }

        /// <summary>
        /// Gets the equipments of the light emitting objects of the given data item, each once, sorted by sort no.
        /// </summary>
        private static List<Equipment> GetDataItemEquipments(DataItem dataItem)
        {
            List<Equipment> equipments = new List<Equipment>();
            foreach (LEO leo in dataItem.LEOList)
            {
                List<LampData> lampDatas = new List<LampData>(leo.LampDataOptionals);
                if (leo.LampData != null)
                    lampDatas.Insert(0, leo.LampData);

                foreach (LampData lampData in lampDatas)
                {
                    // Within a LEO the main lamp data comes first, so its equipment precedes
                    // optional ones of the same sort no.
                    if (lampData != null && lampData.Equip != null && !equipments.Exists(e => IsSameEquipment(e, lampData.Equip)))
                        equipments.Add(lampData.Equip);
                }
            }

            // the default equipment (sort no 0) first; equipments with the same sort no keep their order
            return equipments.OrderBy(e => e.SortNo).ToList();
        }

        private static bool IsSameEquipment(Equipment equipment, Equipment other)
        {
            // An ID of -1 counts as no id, so such equipments match only by reference. The first
            // argument must not be null.
            return ReferenceEquals(equipment, other) || equipment.ID != -1 && equipment.ID == other.ID;
        }

        /// <summary>
        /// Gets the photometry of the light emitting object with the given equipment: the lamp's photometry where
        /// the equipment lets the lamp override it, else the equipment's or the module's photometry, else the
        /// photometry of the light emitting surface.
        /// </summary>
        private static File GetLeoPhotometry(LEO leo, Equipment equipment)
        {
            // the lamp data of the given equipment, the main lamp data if the light emitting object has none with it
            LampData lampData = leo.LampData;
            // The main lamp data is kept when it belongs to the equipment, else the optional one
            // with that equipment is used. If there is none, the main lamp data stays.
            if (equipment != null && (lampData == null || lampData.Equip == null || !IsSameEquipment(lampData.Equip, equipment)))
            {
                LampData lampDataOptional = leo.LampDataOptionals.Find(ld => ld != null && ld.Equip != null && IsSameEquipment(ld.Equip, equipment));
                if (lampDataOptional != null)
                    lampData = lampDataOptional;
            }

            if (lampData != null && lampData.Equip != null)
            {
                if (lampData.Equip.LampCanOverridePhotometry && lampData.Lamp != null && lampData.Lamp.PhotometryFile != null)
                    return lampData.Lamp.PhotometryFile;
                if (lampData.Equip.PhotometryFile != null)
                    return lampData.Equip.PhotometryFile;
                File moduleLdc = GetModuleLDC(lampData.Module);
                if (moduleLdc != null)
                    return moduleLdc;
            }

            // This may be null; the caller then skips the LEO with a warning.
            return leo.LightEmittingSurface.LDC;
        }
    }
}
