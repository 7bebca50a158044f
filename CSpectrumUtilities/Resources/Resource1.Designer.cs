namespace CSpectrumUtilities.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Zugriff auf die Texte in Resource1.resx.
    /// </summary>
    internal class Resource1
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("CSpectrumUtilities.Resources.Resource1", typeof(Resource1).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Normlichtart A als Spektrum-Text (Wellenlänge TAB Intensität je Zeile).
        /// </summary>
        internal static string Norm
        {
            get { return ResourceManager.GetString("Norm", Culture); }
        }

        /// <summary>
        /// Lichtfarben: je Zeile E-Nummer/Name/81 Intensitäten von 380nm bis 780nm.
        /// </summary>
        internal static string LightColors_en_gb
        {
            get { return ResourceManager.GetString("LightColors_en_gb", Culture); }
        }
    }
}
