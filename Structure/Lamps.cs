/*
 * Serializable lamp record that extends BasicObject with electrical, photometric, physical and
 * display values and keeps a list of LampMF maintenance entries. Clone deep-copies the whole
 * record, maintenance entries included, through binary serialization. CreateHash builds an
 * MD5-based string from a fixed subset of fields plus the ID of every maintenance entry, so two
 * lamps give the same hash when those parts match even if other properties differ. LampMF holds a
 * burning time, a lumen maintenance factor and a survival factor under an ID that starts at -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dial.Data.OleDatabases;
using System.Windows.Forms;
using Structure.Helpers;
using Dial.Security.Cryptography;

namespace Structure
{
    [Serializable]
    public class LampDataObj : BasicObject, ICloneable
    {
        double m_Power;
        double m_Flux;
        int m_ColorIndex;
        /// <summary>
        /// CorrectionFactor and LifeTime start at 1 rather than 0; every other numeric field starts
        /// at 0.
        /// </summary>
        double m_CorrectionFactor = 1;
        double m_LifeTime = 1;

        int m_CIELampType;
        double m_EmergencyBallastLumenFactor;
        string m_Manufacturer;
        string m_ILCOS;
        double m_Voltage;
        bool _isAbsolutePhotometry;
        double m_Efficacy;
        /// <summary>
        /// SocketType and ControlGearType start as empty strings; the other string fields start as
        /// null.
        /// </summary>
        string m_SocketType = String.Empty;
        int m_IntegratedBallast;
        string m_Zvei;
        string m_UtilityFrequency;
        int m_RequiredBallast;
        string m_ControlGearType = String.Empty;
        double m_BeamAngle;
        string m_ColorTemperature;
        bool m_IsHidden;
        int m_Shape;
        double m_Length;
        double m_Width;
        double m_Height;

        string m_EnergyLabel;

        int m_CurrentType;

        /// <summary>
        /// The readonly reference is fixed when the object is created; entries can still be added,
        /// removed or reordered.
        /// </summary>
        readonly List<LampMF> m_MaintenanceFactors = new List<LampMF>();

        /// <summary>
        /// BinaryFormatter copies every object this lamp reaches, base-class fields and the
        /// maintenance list included, so each type in that graph needs [Serializable] or Serialize
        /// throws a SerializationException.
        /// </summary>
        public object Clone()
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(memStream, this);
                memStream.Position = 0;
                object returnedValue = formatter.Deserialize(memStream);
                memStream.Close();
                return returnedValue;
            }
        }

        /// <summary>
        /// Only ID, Power, Flux, ColorIndex, CorrectionFactor, LifeTime, CIELampType,
        /// EmergencyBallastLumenFactor, Manufacturer and the maintenance entry IDs feed the hash,
        /// so changing voltage, socket, size or any other property leaves it unchanged. Values are
        /// joined with no separator, and a null Manufacturer adds nothing: ID 5, Power 36, Flux
        /// 3350, ColorIndex 1, both factors 1 and the rest 0 give "536335011100" before MF IDs are
        /// appended.
        /// </summary>
        public string CreateHash()
        {
            string data = m_ID.ToString()
                + m_Power.ToString()
                + m_Flux
                + m_ColorIndex
                + m_CorrectionFactor
                + m_LifeTime
                + m_CIELampType
                + m_EmergencyBallastLumenFactor
                + m_Manufacturer;

            // Entries are taken in list order, so reordering the maintenance list changes the hash
            // even with the same IDs.
            foreach (LampMF mf in m_MaintenanceFactors)
            {
                data += mf.ID.ToString();
            }

            // The concatenated string goes to the library MD5 helper, and its string result is
            // returned as is.
            return MD5Hash.ComputeHash(data);
        }

        #region Properties

        public string ControlGearType
        {
            get
            {
                return m_ControlGearType;
            }
            set
            {
                m_ControlGearType = value;
            }
        }

        public double Voltage
        {
            get
            {
                return m_Voltage;
            }
            set
            {
                m_Voltage = value;
            }
        }

        public string SocketType
        {
            get
            {
                return m_SocketType;
            }
            set
            {
                m_SocketType = value;
            }
        }

        public double Power
        {
            get
            {
                return m_Power;
            }
            set
            {
                m_Power = value;
            }
        }

        public double Flux
        {
            get
            {
                return m_Flux;
            }
            set
            {
                m_Flux = value;
            }
        }

        public int ColorIndex
        {
            get
            {
                return m_ColorIndex;
            }
            set
            {
                m_ColorIndex = value;
            }
        }

        public double CorrectionFactor
        {
            get
            {
                return m_CorrectionFactor;
            }
            set
            {
                m_CorrectionFactor = value;
            }
        }

        public double LifeTime
        {
            get
            {
                return m_LifeTime;
            }
            set
            {
                m_LifeTime = value;
            }
        }

        public int CIELampType
        {
            get
            {
                return m_CIELampType;
            }
            set
            {
                m_CIELampType = value;
            }
        }

        public double EmergencyBallastLumenFactor
        {
            get
            {
                return m_EmergencyBallastLumenFactor;
            }

            set
            {
                m_EmergencyBallastLumenFactor = value;
            }
        }

        public string Manufacturer
        {
            get
            {
                return m_Manufacturer;
            }

            set
            {
                m_Manufacturer = value;
            }
        }

        public string ILCOS
        {
            get
            {
                return m_ILCOS;
            }
            set
            {
                m_ILCOS = value;
            }
        }

        public bool IsAbsolutePhotometry
        {
            get
            {
                return _isAbsolutePhotometry;
            }
            set
            {
                _isAbsolutePhotometry = value;
            }
        }

        public double Efficacy
        {
            get
            {
                return m_Efficacy;
            }
            set
            {
                m_Efficacy = value;
            }
        }

        public int IntegratedBallast
        {
            get
            {
                return m_IntegratedBallast;
            }
            set
            {
                m_IntegratedBallast = value;
            }
        }

        public string Zvei
        {
            get
            {
                return m_Zvei;
            }
            set
            {
                m_Zvei = value;
            }
        }

        public string UtilityFrequency
        {
            get
            {
                return m_UtilityFrequency;
            }
            set
            {
                m_UtilityFrequency = value;
            }
        }

        public int RequiredBallast
        {
            get
            {
                return m_RequiredBallast;
            }
            set
            {
                m_RequiredBallast = value;
            }
        }

        public double BeamAngle
        {
            get
            {
                return m_BeamAngle;
            }
            set
            {
                m_BeamAngle = value;
            }
        }

        public string ColorTemperature
        {
            get
            {
                return m_ColorTemperature;
            }
            set
            {
                m_ColorTemperature = value;
            }
        }

        public bool IsHidden
        {
            get
            {
                return m_IsHidden;
            }
            set
            {
                m_IsHidden = value;
            }
        }

        public int Shape
        {
            get
            {
                return m_Shape;
            }
            set
            {
                m_Shape = value;
            }
        }

        public double Length
        {
            get
            {
                return m_Length;
            }
            set
            {
                m_Length = value;
            }
        }

        public double Width
        {
            get
            {
                return m_Width;
            }
            set
            {
                m_Width = value;
            }
        }

        public double Height
        {
            get
            {
                return m_Height;
            }
            set
            {
                m_Height = value;
            }
        }

        public string EnergyLabel
        {
            get
            {
                return m_EnergyLabel;
            }
            set
            {
                m_EnergyLabel = value;
            }
        }

        public int CurrentType
        {
            get
            {
                return m_CurrentType;
            }
            set
            {
                m_CurrentType = value;
            }
        }

        /// <summary>
        /// Backing field declared next to its property rather than with the other fields.
        /// </summary>
        int _maintenanceType;

        public int MaintenanceType
        {
            get { return _maintenanceType; }
            set { _maintenanceType = value; }
        }

        #endregion

        /// <summary>
        /// Leaves m_ID as BasicObject initializes it.
        /// </summary>
        public LampDataObj()
        {
        }

        /// <summary>
        /// Sets the inherited m_ID; all other fields keep their initial values.
        /// </summary>
        public LampDataObj(int id)
        {
            m_ID = id;
        }
    }

    /// <summary>
    /// Must stay [Serializable] because LampDataObj.Clone serializes the maintenance list along
    /// with the lamp.
    /// </summary>
    [Serializable]
    public class LampMF
    {
        /// <summary>
        /// Starts at -1; only the constructors that take an id or the ID setter replace it.
        /// </summary>
        private int m_ID = -1;
        double m_BurningTime;
        double m_LumenMaintenanceFactor;
        double m_SurvivalFactor;

        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public double BurningTime
        {
            get { return m_BurningTime; }
            set { m_BurningTime = value; }
        }

        public double LumenMaintenanceFactor
        {
            get { return m_LumenMaintenanceFactor; }
            set { m_LumenMaintenanceFactor = value; }
        }

        public double SurvivalFactor
        {
            get { return m_SurvivalFactor; }
            set { m_SurvivalFactor = value; }
        }

        public LampMF()
        {
        }

        public LampMF(int id)
        {
            m_ID = id;
        }

        /// <summary>
        /// Arguments are stored in the order burning time, lumen maintenance factor, survival
        /// factor.
        /// </summary>
        public LampMF(int id, double burningTime, double lumenMF, double survivalFactor)
        {
            m_ID = id;
            m_BurningTime = burningTime;
            m_LumenMaintenanceFactor = lumenMF;
            m_SurvivalFactor = survivalFactor;
        }
    }
}
