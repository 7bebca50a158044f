/*
 * A dynamic attribute node whose display name lives in one DynamicAttributes language-dependent
 * entry with language 0, created on demand by Name. TypeName and TypeNumber are kept in step for
 * names of the form textN.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Structure
{
  public class DynamicAttribute : BasicObject
  {
    private string _typeName;
    private int _typeNumber;
    public DynamicAttribute()
    {
      NodeType = (int)StructureEnums.NodeTypes.DynamicAttribute;
      NodeSubType = 0;
      Maskings = new List<DynamicAttributeMasking>();
      // Name is assigned first, which creates the name entry; TypeName then gets string.Empty,
      // which does not start with text, so the type number stays 0.
      TypeName = Name = string.Empty;
      ProductPart = SearchCategory = string.Empty;
    }

    public StructureEnums.DynamicAttributeType AttributeType { get; set; }

    public StructureEnums.DynamicAttributeSection Section { get; set; }

    public IList<DynamicAttributeMasking> Maskings { get; set; }

    public int CategoryId { get; set; }

    public int SortIndex { get; set; }

    public string TypeName
    {
      get
      {
        return _typeName;
      }
      set
      {
        // A textN value parses N into the type number, e.g. text2 gives 2; a suffix that is not an
        // integer, including none, makes Convert.ToInt32 throw. Other values leave the number
        // unchanged.
        if (value.StartsWith("text"))
        {
          int length = "text".Length;
          _typeNumber = Convert.ToInt32(value.Substring(length, (value.Length - length)));
        }
        _typeName = value;
      }
    }

    /// <summary>
    /// AttributeTypeSpecific, for example 2 (AttributeType == Text)
    /// </summary>
    public int TypeNumber { get { return _typeNumber; } set {
      _typeNumber = value;
      // Rebuilds TypeName as textN, whose setter parses the same N back.
      TypeName = string.Format("text{0}", value);
    }}

    public string Name { get { CreateNameLdiIfNotExists(); return NameLDI.GetContent(0); } set { CreateNameLdiIfNotExists(); NameLDI.Content = value; } }

    /// <summary>
    /// The setter rejects entries of another type with ArgumentException and removes every existing
    /// name entry before adding, leaving exactly one.
    /// </summary>
    public LanguageDependentInformation NameLDI { get { return LangDepInfos.FirstOrDefault(x => x.InformationTypeID == (int)StructureEnums.LanguageDependentInfoTypes.DynamicAttributes); } set { if (value.InformationTypeID != (int)StructureEnums.LanguageDependentInfoTypes.DynamicAttributes) throw new ArgumentException("LDI type must be DynamicAttribute"); LangDepInfos.RemoveAll(x => x.InformationTypeID == (int)StructureEnums.LanguageDependentInfoTypes.DynamicAttributes); LangDepInfos.Add(value); } }

    private void CreateNameLdiIfNotExists()
    {
      LanguageDependentInformation nameLDI = NameLDI;
      if (nameLDI == null)
      {
        nameLDI = new LanguageDependentInformation();
        nameLDI.InformationTypeID = (int)StructureEnums.LanguageDependentInfoTypes.DynamicAttributes; nameLDI.DialDefined = 1; nameLDI.LangID = 0;
        LangDepInfos.Add(nameLDI);
      }
    }

    public string ProductPart { get; set; }

    public string SearchCategory { get; set; }
  }
}
