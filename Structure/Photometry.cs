using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

using Dial.Dialux.LuminaireData.LuminaireDataTools;
using Dial.Dialux.UnifiedLuminaireData;

using PhotometricFunctions;


// ReSharper disable once CheckNamespace
namespace Structure
{

    public partial class Photometry
    {

        public Photometry()
        {
            FileName = string.Empty;
        }

        /// <summary>
        /// Reads the file immediately; see ReadPhotometryFile for the exceptions on an empty, null
        /// or missing path.
        /// </summary>
        public Photometry(string fileName)
        {
            FileContent = ReadPhotometryFile(fileName);
            FileName = fileName;
        }

        /// <summary>
        /// Stores the caller's array itself, unlike LoadByteArray which stores a clone, so later
        /// changes to that array show up here.
        /// </summary>
        public Photometry(Byte[] fileData)
        {
            FileName = string.Empty;
            FileContent = fileData;
        }

        public Photometry(Byte[] fileData, string fileName)
        {
            FileContent = fileData;
            FileName = fileName;
        }

        public string FileName { get; set; }

        public byte[] FileContent { get; private set; }

        public static int DefaultPhotometrySize = 150;

        public const string DefaultLorToleranceFactor = "3";

        /// <summary>
        /// A null or empty name is ignored and the current content is kept.
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                FileContent = ReadPhotometryFile(fileName);
                FileName = fileName;
            }
        }
        public void LoadByteArray(byte[] fileData)
        {
            FileContent = (byte[])fileData.Clone();
            FileName = String.Empty;
        }
        public void LoadByteArray(byte[] fileData, string fileName)
        {
            FileContent = (byte[])fileData.Clone();
            FileName = fileName;
        }

        /// <summary>
        /// The text is read with File.ReadAllText and re-encoded as ASCII, so any non-ASCII
        /// character becomes '?' in the stored bytes.
        /// </summary>
        private Byte[] ReadPhotometryFile(string fileName)
        {
            if (fileName == string.Empty)
                throw new ArgumentException();
            if (fileName == null)
                throw new ArgumentNullException();

            if (!System.IO.File.Exists(fileName))
                throw new FileNotFoundException();

            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            return enc.GetBytes(System.IO.File.ReadAllText(fileName));
        }

        public Image GetPictureAsImage(int pictureSize)
        {
            return GetPictureAsImage(pictureSize, ImageFileFormat.JPG);
        }

        /// <summary>
        /// Detection goes by file extension only, a name ending in "ies" or "ldt" in any case; any
        /// other name, and any exception while parsing, yields Undefined.
        /// </summary>
        public static StructureEnums.PhotometryMeasurementType GetPhotometryType(byte[] bytes, string fileName)
        {
            try
            {
                string text = System.Text.Encoding.UTF8.GetString(bytes);
                // IES-Datei?
                if (fileName.ToLower().EndsWith("ies")) //This detects a IES file
                {
                    // Carriage returns are dropped and tabs become spaces before the lines are
                    // handed to the IES parser.
                    List<string> fileLines = text.Replace("\r", "").Replace("\t", " ").Split('\n').ToList();
                    PhotometricIESFunctions p = new PhotometricIESFunctions();
                    string[] multipleUseLine;
                    p.GetMultipleUseLine(fileLines, out multipleUseLine);
                    double lum = -1;
                    Helper.ParseToDouble(multipleUseLine[1], out lum);

                    // A negative value here marks absolute photometry.
                    if (lum < 0)
                        return StructureEnums.PhotometryMeasurementType.Absolute;
                    // For non-absolute IES data the whole file is parsed again as a luminaire to
                    // read its Eta value and test it against the tolerance.
                    IEulumdat2 eulumdatFileObject = new Eulumdat2Impl();
                    LuminaireFileReader.LoadLuminaireStream(bytes, eulumdatFileObject);
                    return IsWithinLorToleranceFactor(((IEulumdat)eulumdatFileObject).Eta) ? StructureEnums.PhotometryMeasurementType.Relative : StructureEnums.PhotometryMeasurementType.Undefined;
                }
                if (fileName.ToLower().EndsWith("ldt")) // this detects a LDT file
                {
                    string lineCM = GetLine(text, 26);
                    if (lineCM.Trim() != "1")
                        return StructureEnums.PhotometryMeasurementType.Undefined;
                    int isAbsolute = Convert.ToInt32(GetLine(text, 27).Trim());
                    if (isAbsolute < 0)
                        return StructureEnums.PhotometryMeasurementType.Absolute;
                    double lor = double.Parse(GetLine(text, 23), CultureInfo.InvariantCulture);
                    return IsWithinLorToleranceFactor(lor) ? StructureEnums.PhotometryMeasurementType.Relative : StructureEnums.PhotometryMeasurementType.Undefined;
                }
            }
            catch
            {

            }
            return StructureEnums.PhotometryMeasurementType.Undefined;
        }

        /// <summary>
        /// Shape2DId comes from the LDC data, while the three sizes come from the light emitting
        /// object loaded from the same bytes, cast from double to decimal. For shape 1, width and
        /// length come from the two axes other than a zero one, e.g. size (0, 600, 1200) gives
        /// Width 1200 and Length 600, and with no zero axis from X and Y; shape 2 takes X as
        /// Diameter; other ids zero all three.
        /// </summary>
        public static LeoShapeSize GetLeoShapeSize(byte[] ldcRawData)
        {
            LeoShapeSize ret = new LeoShapeSize();
            LdcData data = Helper.GetLdcDataFromByteArray(ldcRawData);
            LightEmittingObjClass leo = new LightEmittingObjClass();
            object rawData = ldcRawData;
            leo.LoadFromSafearray(ref rawData);
            tagVec3D size = leo.Size;
            ret.Shape2DId = data.Shape2DId;
            ret.X = ((decimal)(double)size.m_X);
            ret.Y = ((decimal)(double)size.m_Y);
            ret.Z = ((decimal)(double)size.m_Z);
            switch (data.Shape2DId)
            {
                case 1:
                    if (size.m_X.Equals(0.0))
                    {
                        ret.Width = ((decimal)(double)size.m_Z);
                        ret.Length = ((decimal)(double)size.m_Y);
                    }
                    else if (size.m_Y.Equals(0.0))
                    {
                        ret.Width = ((decimal)(double)size.m_X);
                        ret.Length = ((decimal)(double)size.m_Z);
                    }
                    else
                    {
                        ret.Width = ((decimal)(double)size.m_X);
                        ret.Length = ((decimal)(double)size.m_Y);
                    }
                    break;
                case 2:
                    ret.Diameter = (decimal)(double)size.m_X;
                    break;
                default:
                    ret.Length = 0;
                    ret.Width = 0;
                    ret.Diameter = 0;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// True when the LOR differs from 100 by no more than the tolerance: 98.5 with tolerance 3
        /// gives 1.5 and true, 95 gives 5 and false. When the option is missing, the default "3" is
        /// written back to the settings; an option that does not convert to an integer gives false.
        /// </summary>
        private static bool IsWithinLorToleranceFactor(double ldcLor)
        {
            object optionObject = ToolSettingsAccess.GetOption("LORtoleranceFactor");
            if (optionObject == null)
            {
                optionObject = DefaultLorToleranceFactor;
                ToolSettingsAccess.SetOption("LORtoleranceFactor", optionObject);
            }
            try
            {
                int lorToleranceFactor = Convert.ToInt32(optionObject, CultureInfo.InvariantCulture);
                return !(Math.Abs(100 - ldcLor) > lorToleranceFactor);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the 1-based line, or null when the text has fewer lines.
        /// </summary>
        private static string GetLine(string text, int lineNo)
        {
            string[] lines = text.Replace("\r", "").Split('\n');
            if (lines.Length < lineNo)
                return null;
            return lines[lineNo - 1];
        }

        /// <summary>
        /// Only for file names ending in "ldt". Inside one transaction it saves a clone with "_abs"
        /// inserted before the extension, e.g. "lamp.ldt" becomes "lamp_abs.ldt", then saves the
        /// original again with ID -1 and deletes links by that ID. Any exception rolls back and is
        /// rethrown.
        /// </summary>
        public static void SetAbsoluteLdtIndicator(Structure.File file, DBA dba)
        {
            if (!file.FileName.ToLower().EndsWith("ldt"))
                throw new ArgumentException("Setting absolute indicator is only possible on LDTs", "file");
            bool rollbacked = false;
            try
            {
                dba.BeginTransaction();
                byte[] newArray = Photometry.SetAbsoluteLdtIndicator(file.BinaryContent);
                Structure.File newFile = (Structure.File)file.Clone();
                newFile.BinaryContent = newArray;
                newFile.FileName = file.FileName.Insert(file.FileName.LastIndexOf(".", StringComparison.Ordinal), "_abs");
                dba.SaveFileWithoutNode(newFile, true, true);
                // Damit der alte Knoten beendet wird!
                file.ID = -1;
                dba.SaveFile(file, true);
                dba.DeleteLinks(file.ID, true);
            }
            catch (Exception)
            {
                rollbacked = true;
                dba.RollBackTransaction();
                throw;
            }
            finally
            {
                // The flag keeps EndTransaction from running after a rollback.
                if (!rollbacked)
                    dba.EndTransaction();
            }
        }

        public static byte[] SetAbsoluteLdtIndicator(byte[] binaryContent)
        {
            string fileText = System.Text.Encoding.UTF8.GetString(binaryContent);
            fileText = SetLine(fileText, 27, "-1");
            return System.Text.Encoding.UTF8.GetBytes(fileText);
        }

        /// <summary>
        /// Finds the TILT=NONE line in any case and writes -1 into the following line: when that
        /// line has more than two values its second non-empty value is replaced, otherwise the line
        /// after it is set to "-1" followed by a carriage return. From the line after TILT=NONE on,
        /// every tab, space or comma in each line becomes a single space, e.g. "1\t2,3" becomes "1
        /// 2 3".
        /// </summary>
        public static byte[] SetAbsoluteIesIndicator(byte[] binaryContent)
        {
            var fileText = System.Text.Encoding.UTF8.GetString(binaryContent).Split('\n');

            char[] separator = { '\t', ' ', ',' };
            bool solved = false;
            bool foundNoneValue = false;
            for (int i = 0; i < fileText.Length; i++)
            {
                if (fileText[i].ToUpper().Contains("TILT=NONE"))
                {
                    // Der Darauffolgenede Wert ist der absolute ind.
                    i++;
                    if (i < fileText.Length)
                    {
                        string newText;
                        if (ChangeAbsoluteIesIndicatorInLine(separator, fileText[i].Trim(), out newText))
                        {
                            fileText[i] = newText;
                            solved = true;
                        }
                        // Wenn es die Zeile als Separate gibt - dann muss sie noch bereitgelegt werden ...
                        if (!solved)
                        {
                            fileText[i + 1] = "-1" + '\r';
                        }
                    }

                    foundNoneValue = true;
                }

                if (foundNoneValue)
                {
                    var splitted = fileText[i].Split(separator);
                    fileText[i] = string.Join(" ", splitted);
                }
            }

            var joined = string.Join("\n", fileText);

            return System.Text.Encoding.UTF8.GetBytes(joined);
        }

        private static bool ChangeAbsoluteIesIndicatorInLine(char[] separator, string line, out string result)
        {
            // Analyse TILT Line
            result = line;
            string[] values = line.Split(separator);
            // Lines with two or fewer values are left unchanged and reported as not changed.
            // Otherwise empty fields from adjacent separators are skipped; e.g. "1  1000 1" splits
            // into "1", "", "1000", "1" and becomes "1  -1 1".
            if (values.Length > 2)
            {
                int offset = 1;
                while (string.IsNullOrEmpty(values[offset]))
                {
                    offset++;
                }
                values[offset] = "-1";
                result = string.Join(" ", values);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Carriage returns are removed before splitting and lines are rejoined with
        /// Environment.NewLine, so output line endings follow the platform rather than the input.
        /// Throws ArgumentException when the text has fewer than lineNo lines.
        /// </summary>
        private static string SetLine(string text, int lineNo, string value)
        {
            string[] lines = text.Replace("\r", "").Split('\n');
            if (lines.Count() < lineNo)
                throw new ArgumentException("lineNo is higher than the linecount of the text", "lineNo");
            lines[lineNo - 1] = value;
            return lines.Aggregate((aggregate, next) => aggregate + Environment.NewLine + next);
        }

    }
}
