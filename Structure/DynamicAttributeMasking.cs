/*
 * Plain record: attribute id, rule name, masked name and hidden flag.
 */
namespace Structure
{
  public class DynamicAttributeMasking
  {
    public int AttributeId { get; set; }
    public string RuleName { get; set; }
    public string MaskedName { get; set; }
    public bool IsHidden { get; set; }
  }
}
