/*
 * Gives deriving model objects an integer NodeId and makes equality and hashing depend on that id
 * alone, so instances with the same id match as set entries or dictionary keys.
 */
namespace Dial.PlugInComponents.Model
{
    public class BaseAttributes
    {
        public int NodeId { get; set; }
        
        /// <summary>
        /// Skips the runtime-type check, so objects of different subclasses with equal NodeId
        /// compare equal here.
        /// </summary>
        public bool Equals(BaseAttributes other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return other.NodeId == NodeId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((BaseAttributes)obj);
        }

        /// <summary>
        /// NodeId must not change while the object sits in a hash set or serves as a key.
        /// </summary>
        public override int GetHashCode()
        {
            return NodeId.GetHashCode();
        }
    }
}
