// Stand-in for DIALux's .NET luminaire-file library Dial.Dialux.LuminaireData.LuminaireDataTools:
// reads a photometry file (EULUMDAT or IES) into a EULUMDAT data object, through the photometry parser
// of Dial.PhotometrySuite.Import.
using System;

namespace Dial.Dialux.LuminaireData.LuminaireDataTools
{
    public interface IEulumdat
    {
        /// <summary>Light output ratio of the luminaire in %.</summary>
        double Eta { get; }
    }

    public interface IEulumdat2
    {
    }

    public class Eulumdat2Impl : IEulumdat2, IEulumdat
    {
        public double Eta { get; set; }
    }

    public static class LuminaireFileReader
    {
        public static void LoadLuminaireStream(byte[] content, IEulumdat2 eulumdat)
        {
            Dial.Dialux.UnifiedLuminaireData.LightEmittingObjClass leo = new Dial.Dialux.UnifiedLuminaireData.LightEmittingObjClass();
            object safearray = content;
            leo.LoadFromSafearray(ref safearray);
            ((Eulumdat2Impl)eulumdat).Eta = leo.PhotometricObj.EtaA;
        }
    }
}

namespace Dial.Dialux.LuminaireData.Repositories
{
    // DIALux's luminaire-data repositories: the catalogue code names the namespace but uses none of its types.
    internal static class NamespaceMarker
    {
    }
}
