/*
 * Plain data for one dynamic attribute category: id, name, section, sort number and flag.
 */
using StructureEnums;

namespace Structure
{
  public class DynamicAttributeCategory
  {
    public int Id { get; set; }

    public string Name { get; set; }

    public DynamicAttributeSection Section { get; set; }

    public int SortNo { get; set; }

    public bool Flag { get; set; }
  }
}
