/*
 * Pairs a text value with an integer id, and the constructors leave an omitted part at null or 0.
 */
namespace Dial.PlugInComponents.Model
{
    public class DcItem
    {
        public string Value { get; set; }

        public int Id { get; set; }

        public DcItem()
        {
        }

        public DcItem(string value)
        {
            Value = value;
        }

        public DcItem(string value, int id)
        {
            Value = value;
            Id = id;
        }
    }
}
