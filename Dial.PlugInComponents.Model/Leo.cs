/*
 * Holds an Ldc number, a socket string and one flag alongside the inherited NodeId.
 */
namespace Dial.PlugInComponents.Model
{
    public class Leo : BaseAttributes
    {
        #region Properties

        //LDC
        public int Ldc { get; set; }

        //Equipment
        public bool UseLampOrEquipmentPhotometry { get; set; }

        //Sockelung
        public string Socket { get; set; }
        #endregion
    }
}
