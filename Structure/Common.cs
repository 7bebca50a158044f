/*
 * Shared enums, interfaces and one constant used across the structure model. Most enums are plain
 * value sets. The four license enums are [Flags] masks over ulong, meant to be combined with | and
 * tested with & or HasFlag; one ulong holds at most 64 bits, so the features are spread over
 * separate mask types. The interfaces describe a node that can have several parents, a
 * contravariant modifier applied to an operand, and a tool that takes manufacturer data and loads
 * side-bar content.
 */
using System;
using System.Collections.Generic;
using StructureEnums.Enums;

namespace Structure
{
    /// <summary>
    /// Values rise with severity in steps of 100, so casting to int and comparing ranks them; an
    /// unset ErrorClass field is 0, which is Unknown.
    /// </summary>
    public enum ErrorClass
    {
        Unknown = 0,
        DebugInfo = 100,
        DebugWarning = 200,
        Warning = 300,
        Error = 400,
        Crashlog = 500
    }

    /// <summary>
    /// Parents is a list rather than a single reference, so one node can hang under more than one
    /// BasicObject.
    /// </summary>
    internal interface INode
    {
        List<BasicObject> Parents { get; set; }
    }

    /// <summary>
    /// T is contravariant (in), so an IObjectModificator of a base type can be passed where one of
    /// a derived type is expected.
    /// </summary>
    public interface IObjectModificator<in T>
    {
        void Modify(T operand);
    }

    public interface ITool
    {
        void SetManufName(string name);

        void SetManufLogo(byte[] content);

        /// <summary>
        /// The CancelEventArgs lets the implementation set Cancel; how the caller reacts to that is
        /// decided on the calling side.
        /// </summary>
        void LoadContent(string sideBarIdentifier, System.ComponentModel.CancelEventArgs e);

        void ActivateSideBarItems();

        void LoadLuminaireManagementWithRegionTab();
    }

    /// <summary>
    /// Each member except Standard takes one bit, from bit 0 up to bit 58. Standard is 0, so
    /// HasFlag(Standard) is true for any value and cannot test for a feature.
    /// </summary>
    [Flags]
    public enum LicenseFeatures1 : ulong
    {
        Standard = 0,
        CreatePdfFromDB = 1UL << 0,
        AdvancedStati = 1UL << 1,
        UserDefinedMountingTypes = 1UL << 2,
        AdvancedGroups5 = 1UL << 3,
        AdvancedGroups10 = 1UL << 4,
        Hierarchy = 1UL << 5,
        EnableModels = 1UL << 6,
        AdditionalTexts = 1UL << 7,
        AdditionalFiles = 1UL << 8,
        MaintenanceSpecialLuminaire = 1UL << 9,
        CompactLuminaireInput = 1UL << 10,
        GraphicSpektraEditor = 1UL << 11,
        LDTExport = 1UL << 12,
        GroupPictures = 1UL << 13,
        LDTEditor = 1UL << 14,
        TimeBasedStati = 1UL << 15,
        DataImportExport = 1UL << 16,
        AccessoryManagement = 1UL << 17,
        MultiUser = 1UL << 18,
        DisableDesignCriteria = 1UL << 19,
        EnableExportCheckSettings = 1UL << 20,
        ExportGAEB = 1UL << 21,
        ExportB2063 = 1UL << 22,
        ULDExport = 1UL << 23,
        AdditionalLinks = 1UL << 24,
        AdditionalTextsLamp = 1UL << 25,
        AdditionalFilesLamp = 1UL << 26,
        AdditionalLinksLamp = 1UL << 27,
        GroupDescriptionText = 1UL << 28,
        AdditionalTextsGroup = 1UL << 29,
        AdditionalFilesGroup = 1UL << 30,
        AdditionalLinksGroup = 1UL << 31,
        ManufacturerInformation = 1UL << 32,
        LampGroups = 1UL << 33,
        AccessoryOrderMatters = 1UL << 34,
        AdditionalInfoTemplatesLamp = 1UL << 35,
        MarkLampAsPowerSupply = 1UL << 36,
        UserDefinedSockets = 1UL << 37,
        ArticleNameExport = 1UL << 38,
        EnableEmptyPhotometries = 1UL << 39,
        AdditionalInfoTemplatesLuminaire = 1UL << 40,
        AdditionalInfoTemplatesAccessory = 1UL << 41,
        AdditionalTextsAccessory = 1UL << 42,
        AdditionalFilesAccessory = 1UL << 43,
        AdvancedGroups20 = 1UL << 44,
        AdditionalInfoTemplatesGroups = 1UL << 45,
        AdditionalInfoTemplatesLampGroups = 1UL << 46,
        AdditionalTextsAccessoryCombi = 1UL << 47,
        AdditionalFilesAccessoryCombi = 1UL << 48,
        AccessoryFluxReductionFactor = 1UL << 49,
        DisableGroupRequirements = 1UL << 50,
        LampAccessoryManagement = 1UL << 51,
        ExcelExport = 1UL << 52,
        EnableRegionalizedProducts = 1UL << 53,
        SupportMultipleDatabases = 1UL << 54,
        EquipmentPosition = 1UL << 55,
        StandardReluxExport = 1UL << 56,
        OptionalArticleNumber = 1UL << 57,
        DynamicAttributeRules = 1UL << 58
    }

    /// <summary>
    /// A separate mask with only bit 0 defined.
    /// </summary>
    [Flags]
    public enum LicenseFeatures2 : ulong
    {
        GroupNamesEdit = 1UL << 0
    }

    /// <summary>
    /// Demo, LampMode and LumSearchMode each take one bit, bits 0 to 2.
    /// </summary>
    [Flags]
    public enum LicenseFeatures3 : ulong
    {
        Demo = 1UL << 0,
        LampMode = 1UL << 1,
        LumSearchMode = 1UL << 2,
        FTPUpload = 5
    }

    /// <summary>
    /// Bit positions do not follow the numeric order of the names (L1054 is bit 29 and L1042 is bit
    /// 30), so a member's bit must be read from this list, not worked out from its name.
    /// </summary>
    [Flags]
    public enum LicenseFeatures4 : ulong
    {
        L1028 = 1UL << 0,
        L1029 = 1UL << 1,
        L1030 = 1UL << 2,
        L1031 = 1UL << 3,
        L1032 = 1UL << 4,
        L1033 = 1UL << 5,
        L1034 = 1UL << 6,
        L1035 = 1UL << 7,
        L1036 = 1UL << 8,
        L1038 = 1UL << 9,
        L1040 = 1UL << 10,
        L1041 = 1UL << 11,
        L1043 = 1UL << 12,
        L1044 = 1UL << 13,
        L1045 = 1UL << 14,
        L1048 = 1UL << 15,
        L1049 = 1UL << 16,
        L1050 = 1UL << 17,
        L1051 = 1UL << 18,
        L1053 = 1UL << 19,
        L1055 = 1UL << 20,
        L1060 = 1UL << 21,
        L1061 = 1UL << 22,
        L1062 = 1UL << 23,
        L1063 = 1UL << 24,
        L2052 = 1UL << 25,
        L2057 = 1UL << 26,
        L2067 = 1UL << 27,
        L2070 = 1UL << 28,
        L1054 = 1UL << 29,
        L1042 = 1UL << 30
    }

    /// <summary>
    /// The values are powers of two but the enum has no [Flags], so a combined value such as 3 is a
    /// valid int cast but ToString prints it as a number; there is no member for 0, which is what
    /// an unset field holds.
    /// </summary>
    public enum LightDirection
    {
        Down = 1,
        Front = 2,
        Side = 4
    }

    /// <summary>
    /// An unset field is 0, which is Simple.
    /// </summary>
    public enum LuminaireType
    {
        Simple = 0,
        SimpleWithModel = 1,
        SimpleLED = 2,
        SimpleWithModelLED = 3,
        Complex = 4
    }

    /// <summary>
    /// A const is copied into every assembly that uses it at build time, so changing this value
    /// only reaches other assemblies when they are rebuilt.
    /// </summary>
    public static class TemplateDbConstants 
    {
        public const int IncrementalDatabaseVersion = 20;
    }
}
