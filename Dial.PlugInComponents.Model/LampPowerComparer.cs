/*
 * Treats lamps as equal when their Power values are equal, for hash sets or Distinct.
 */
using System.Collections.Generic;

namespace Dial.PlugInComponents.Model
{
    internal class LampPowerComparer : IEqualityComparer<Lamp>
    {
        /// <summary>
        /// A null lamp argument throws.
        /// </summary>
        public bool Equals(Lamp lamp1, Lamp lamp2)
        {
            return lamp1.Power.Equals(lamp2.Power);
        }

        public int GetHashCode(Lamp lamp)
        {
            return lamp.Power.GetHashCode();
        }
    }
}
