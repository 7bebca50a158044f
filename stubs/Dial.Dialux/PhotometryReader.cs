// Stand-in for DIALux's photometry import: fills a light-emitting object from a photometry file
// (EULUMDAT or IES), read by the photometry parser of Dial.PhotometrySuite.Import.
using System;
using System.Globalization;
using System.IO;
using Dial.PhotometrySuite.Core;
using Dial.PhotometrySuite.Import;

namespace Dial.Dialux.UnifiedLuminaireData
{
    internal static class PhotometryReader
    {
        internal static void Read(byte[] content, LightEmittingObjClass leo)
        {
            PhotometryData data;
            using (MemoryStream stream = new MemoryStream(content))
                data = new PhotometryParser(LorReturnMode.Efficacy).Parse(stream, false);

            leo.Name = data.LuminaireName ?? "";
            // sizes in m; a width of 0 means a round luminous area (Shape2D 2), otherwise rectangular (1):
            // x = width, y = length, a round area has its diameter in x and y
            bool round = data.LuminousWidth == 0;
            leo.Shape2D = data.LuminousLength == 0 && round ? 0 : (round ? 2 : 1);
            leo.Size = new tagVec3D { m_X = (round ? data.LuminousLength : data.LuminousWidth) / 1000, m_Y = data.LuminousLength / 1000, m_Z = 0 };
            bool roundBody = data.Width == 0;
            leo.LuminaireSize = new tagVec3D { m_X = (roundBody ? data.Length : data.Width) / 1000, m_Y = data.Length / 1000, m_Z = data.Height / 1000 };
            leo.HeightC0 = data.LuminousHeightC0 / 1000;
            leo.HeightC90 = data.LuminousHeightC90 / 1000;
            leo.HeightC180 = data.LuminousHeightC180 / 1000;
            leo.HeightC270 = data.LuminousHeightC270 / 1000;

            leo.PhotometricObj.EtaA = data.LightOutputRatio;
            leo.PhotometricObj.EtaB = data.DownwardFluxFraction;
            double[,] intensities = new double[data.CPlanes.Length, data.GammaAngles.Length];
            for (int c = 0; c < data.CPlanes.Length; c++)
                for (int g = 0; g < data.GammaAngles.Length; g++)
                    intensities[c, g] = data.Intensities[c][g];
            leo.PhotometricObj.SetTable((double[])data.CPlanes.Clone(), (double[])data.GammaAngles.Clone(), intensities);

            leo.LampData.Clear();
            foreach (LampSet set in data.LampSets)
            {
                LampData lamp = new LampData
                {
                    NoLamps = set.NumberOfLamps,
                    TotalLoad = set.Wattage,
                    Flux = set.TotalFlux,
                    ColorTemperature = set.ColorTemperature ?? "",
                    ColorRendering = set.ColorRenderingIndex ?? ""
                };
                lamp.set_Name(0, set.LampType ?? "");
                leo.LampData.Add(lamp);
            }
            leo.SetHeader(data.Manufacturer, 1, data.MeasurementReport, data.LuminaireNumber, data.FileName, "", 1, data.Tilt, null);
        }
    }
}
