/*
 * Encodes and decodes the pipe message format: a 48-byte header followed by a flat run of
 * length-prefixed parts, each of which may nest its own subparts. The CreatePart overloads and
 * CreateHeader build byte arrays. BuildLampMessage chains them to serialize a lamp, counting parts
 * as it goes and prepending the header last, because the header carries the body length. GetHeader
 * reads the header fields back at fixed offsets. GetParts walks the body, recursing through
 * GetSubParts, to record where each name and value lies; GetString, GetDouble and GetInt then
 * decode a value from those offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Structure
{
    /// <summary>
    /// Helper class for creating and parsing parts and headers for pipe messages.
    /// </summary>
    public class PipeHelper
    {
        /// <summary>
        /// Gets a List of Part objects based on the byte array.
        /// </summary>
        /// <param name="message">bytearray with parts.</param>
        /// <returns>List of parts including their subparts.</returns>
        public static List<Part> GetParts(byte[] message)
        {
            UnicodeEncoding uniEncoding = new UnicodeEncoding();
            List<Part> parts = new List<Part>();

            // The MessageLength at offset 16 also counts the 48 header bytes, so it marks the
            // absolute end of the last part; parsing starts at 48, just past the header, and
            // BitConverter throws if an offset runs past the end of message.
            int length = BitConverter.ToInt32(message, 16);
            int curIndex = 48;
            // Each part is [total length][name block length][name char count][UTF-16
            // name][number][value length][value][subpart count][subparts], every int 4 bytes; the
            // loop stops once 4 or fewer bytes remain before length.
            while (curIndex + 4 < length)
            {
                int length2 = BitConverter.ToInt32(message, curIndex);

                Part p = new Part();
                // The name block length covers the char-count int plus the name, so subtracting 4
                // gives the name's byte length: "Entity" stores 16, giving 12 bytes.
                int nameLength = BitConverter.ToInt32(message, curIndex + 4) - 4;
                int offset2 = BitConverter.ToInt32(message, curIndex + 8);
                // Skips the three leading ints, the name, the number and the value-length int, so
                // for "Entity" at index 48 the value starts at 48+12+12+8 = 80.
                p.ValueStartIndex = curIndex + 12 + nameLength + 4 + 4;
                p.Number = BitConverter.ToInt32(message, curIndex + 12 + nameLength);
                p.PartName = uniEncoding.GetString(message, curIndex + 12, nameLength);
                p.StartIndex = curIndex;
                p.PartLength = length2;
                p.ValueLength = BitConverter.ToInt32(message, curIndex + 12 + nameLength + 4);
                // The subpart count sits right after the value, and the first subpart follows that
                // 4-byte count.
                p.StartIndexSubParts = p.ValueStartIndex + p.ValueLength + 4;
                p.SubParts = GetSubParts(message, p);
                parts.Add(p);
                // Advancing by the part's own total length steps over its value and all of its
                // nested subparts at once.
                curIndex = curIndex + length2;
            }

            return parts;
        }

        /// <summary>
        /// Gets the sub-parts of a parts in the array.
        /// </summary>
        /// <param name="message">Byte array</param>
        /// <param name="part">Part to get subparts for.</param>
        /// <returns>List of Parsed Parts.</returns>
        private static List<Part> GetSubParts(byte[] message, Part part)
        {
            List<Part> parts = new List<Part>();
            UnicodeEncoding uniEncoding = new UnicodeEncoding();

            // Reads the count stored after the part's value and decodes that many subparts in
            // sequence, each laid out like a top-level part; recursion ends at parts whose count
            // is zero, which is what the CreatePart overloads without a subpart list always write.
            int subPartStartIndex = part.StartIndexSubParts;
            int subPartCount = BitConverter.ToInt32(message, part.ValueStartIndex + part.ValueLength);
            for (int j = 0; j < subPartCount; j++)
            {
                Part subPart = new Part();
                subPart.StartIndex = subPartStartIndex;
                subPart.PartLength = BitConverter.ToInt32(message, subPartStartIndex);
                int nameLength = BitConverter.ToInt32(message, subPart.StartIndex + 4) - 4;
                subPart.PartName = uniEncoding.GetString(message, subPart.StartIndex + 12, nameLength);
                subPart.Number = BitConverter.ToInt32(message, subPart.StartIndex + 12 + nameLength);
                subPart.ValueStartIndex = subPart.StartIndex + 12 + nameLength + 4 + 4;
                subPart.ValueLength = BitConverter.ToInt32(message, subPart.StartIndex + 12 + nameLength + 4);

                subPart.StartIndexSubParts = subPart.ValueStartIndex + subPart.ValueLength + 4;
                subPart.SubParts = GetSubParts(message, subPart);
                // Each subpart's total length already includes its own nested subparts, so adding
                // it lands on the next sibling.
                subPartStartIndex = subPartStartIndex + subPart.PartLength;
                parts.Add(subPart);
            }

            return parts;
        }

        /// <summary>
        /// String values are stored as a char-count int followed by UTF-16 bytes, so the count is
        /// skipped and valueLength-4 bytes are decoded: a "Lamp" value has a ValueLength of 12 and
        /// yields 8 bytes, four chars.
        /// </summary>
        public static string GetString(byte[] message, int valueStartIndex, int valueLength)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            return encoding.GetString(message, valueStartIndex + 4, valueLength -4);
        }

        /// <summary>
        /// Reads 8 bytes at the given index; pass Part.ValueStartIndex, not StartIndex.
        /// </summary>
        public static double GetDouble(byte[] message, int valueStartIndex)
        {
            return BitConverter.ToDouble(message, valueStartIndex);
        }

        public static int GetInt(byte[] message, int valueStartIndex)
        {
            return BitConverter.ToInt32(message, valueStartIndex);
        }


        /// <summary>
        /// Produces [char count][UTF-16 bytes]; the prefix counts chars, not bytes, so "Lamp" gives
        /// 4 followed by 8 bytes.
        /// </summary>
        private static byte[] GetStringBytes(string input)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            List<byte> strBytes = new List<byte>(encoding.GetBytes(input));

            strBytes.InsertRange(0, BitConverter.GetBytes(input.Length));

            return strBytes.ToArray();
        }

        /// <summary>
        /// Adds one more prefix holding the byte count of the string bytes, so "Entity" becomes
        /// [16][6][12 name bytes], 20 bytes in all.
        /// </summary>
        private static byte[] GetPartNameBytes(string input)
        {
            List<byte> strBytes = new List<byte>(GetStringBytes(input));

            strBytes.InsertRange(0, BitConverter.GetBytes(strBytes.Count));

            return strBytes.ToArray();
        }

        /// <summary>
        /// The leading length is computed last and adds 8, 4 for itself and 4 for the zero subpart
        /// count appended after it: "Entity", 0, "Lamp" has 40 bytes before the prefix, so the
        /// prefix is 48 and the whole part is 48 bytes.
        /// </summary>
        public static byte[] CreatePart(string partName, int number, string value)
        {
            List<byte> bytes = new List<byte>(GetPartNameBytes(partName));
            bytes.AddRange(BitConverter.GetBytes(number));

            byte[] valueBytes = GetStringBytes(value);
            bytes.AddRange(BitConverter.GetBytes(valueBytes.Length));
            bytes.AddRange(valueBytes);

            bytes.InsertRange(0, BitConverter.GetBytes(bytes.Count + 8));

            bytes.AddRange(BitConverter.GetBytes(0));

            return bytes.ToArray();
        }

        /// <summary>
        /// Each subpart must be a complete part from another CreatePart call; the subparts are
        /// copied in order after their count. The length prefix adds only 4 because the count is
        /// already in the list, and a null list writes a count of zero, so GetSubParts reads none.
        /// </summary>
        public static byte[] CreatePart(string partName, int number, string value, List<byte[]> parts)
        {
            List<byte> bytes = new List<byte>(GetPartNameBytes(partName));
            bytes.AddRange(BitConverter.GetBytes(number));

            byte[] valueBytes = GetStringBytes(value);
            bytes.AddRange(BitConverter.GetBytes(valueBytes.Length));
            bytes.AddRange(valueBytes);

            if (parts != null)
            {
                bytes.AddRange(BitConverter.GetBytes(parts.Count));
                foreach (byte[] part in parts)
                {
                    bytes.AddRange(part);
                }
            }
            else
                bytes.AddRange(BitConverter.GetBytes(0));
            bytes.InsertRange(0, BitConverter.GetBytes(bytes.Count + 4));

            return bytes.ToArray();
        }

        public static byte[] CreatePart(string partName, int number, double value)
        {
            List<byte> bytes = new List<byte>(GetPartNameBytes(partName));
            bytes.AddRange(BitConverter.GetBytes(number));

            byte[] valueBytes = BitConverter.GetBytes(value);
            bytes.AddRange(BitConverter.GetBytes(valueBytes.Length));
            bytes.AddRange(valueBytes);

            bytes.InsertRange(0, BitConverter.GetBytes(bytes.Count + 8));

            bytes.AddRange(BitConverter.GetBytes(0));

            return bytes.ToArray();
        }    
        
        /// <summary>
        /// The value is the raw doubles back to back with no count, so its length is 8 per element;
        /// GetParts records only the span, and element i can be read with GetDouble at
        /// ValueStartIndex + 8*i.
        /// </summary>
        public static byte[] CreatePart(string partName, int number, double[] value)
        {
            List<byte> bytes = new List<byte>(GetPartNameBytes(partName));
            bytes.AddRange(BitConverter.GetBytes(number));

            bytes.AddRange(BitConverter.GetBytes(value.Length * sizeof(double)));
            for (int i = 0; i < value.Length; i++)
            {
                bytes.AddRange(BitConverter.GetBytes(value[i]));
            }

            bytes.InsertRange(0, BitConverter.GetBytes(bytes.Count + 8));

            bytes.AddRange(BitConverter.GetBytes(0));

            return bytes.ToArray();
        }

        public static byte[] CreatePart(string partName, int number, int value)
        {
            List<byte> bytes = new List<byte>(GetPartNameBytes(partName));
            bytes.AddRange(BitConverter.GetBytes(number));

            byte[] valueBytes = BitConverter.GetBytes(value);
            bytes.AddRange(BitConverter.GetBytes(valueBytes.Length));
            bytes.AddRange(valueBytes);

            bytes.InsertRange(0, BitConverter.GetBytes(bytes.Count + 8));

            bytes.AddRange(BitConverter.GetBytes(0));

            return bytes.ToArray();
        }

        /// <summary>
        /// The bytes are stored exactly as given after their length, with no char-count prefix, so
        /// GetString does not apply to them.
        /// </summary>
        public static byte[] CreatePart(string partName, int number, byte[] value)
        {
            List<byte> bytes = new List<byte>(GetPartNameBytes(partName));

            bytes.AddRange(BitConverter.GetBytes(number));

            bytes.AddRange(BitConverter.GetBytes(value.Length));
            bytes.AddRange(value);

            bytes.InsertRange(0, BitConverter.GetBytes(bytes.Count + 8));

            bytes.AddRange(BitConverter.GetBytes(0));

            return bytes.ToArray();
        }

        public static Header GetHeader(byte[] message)
        {
            Header head = null;
            List<byte> messageList = new List<byte>(message);

            // Preamble and checksum are copied as 16-byte arrays and the integers are read in
            // place at offsets 16, 20, 24 and 44, so the message must be at least 48 bytes long or
            // GetRange or BitConverter throws.
            byte[] preamble = messageList.GetRange(0, 16).ToArray();
            int length = BitConverter.ToInt32(message, 16);
            int type = BitConverter.ToInt32(message, 20);
            int version = BitConverter.ToInt32(message, 24);
            byte[] checksum = messageList.GetRange(28, 16).ToArray();
            int numberofparts = BitConverter.ToInt32(message, 44);

            head = new Header();
            head.Preamble = preamble;
            head.MessageLength = length;
            head.Type = type;
            head.Version = version;
            head.CheckSum = checksum;
            head.PartCount = numberofparts;

            return head;
        }

        /// <summary>
        /// Builds the 48-byte header: a preamble of twelve 0x55 bytes and four 0xff bytes, a total
        /// length of body + 48, the type, version 1, 16 zero checksum bytes and the part count;
        /// only the body's length is used.
        /// </summary>
        public static byte[] CreateHeader(byte[] messageBody, int messageType, int partCount)
        {
            List<byte> bytes = new List<byte>(48){0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55,
                0x55, 0x55, 0x55, 0x55, 0x55, 0xff, 0xff, 0xff, 0xff};
            bytes.AddRange(BitConverter.GetBytes(messageBody.Length + 48));
            bytes.AddRange(BitConverter.GetBytes(messageType));
            bytes.AddRange(BitConverter.GetBytes(1));
            bytes.AddRange(BitConverter.GetBytes(0L));
            bytes.AddRange(BitConverter.GetBytes(0L));
            bytes.AddRange(BitConverter.GetBytes(partCount));

            return bytes.ToArray();
        }

        /// <summary>
        /// Builds the lamp message bytearray.
        /// </summary>
        /// <param name="lamp">The lamp.</param>
        /// <returns>ByteArray with LampMessage</returns>
        public static byte[] BuildLampMessage(LampGeometry lamp)
        {
            // partCount is raised after every part so the header matches the number of parts
            // written; any new part needs its own increment.
            int partCount = 0;
            List<byte> message = new List<byte>(CreatePart("Entity", 0, "Lamp"));
            partCount = partCount + 1;
            message.AddRange(CreatePart("EntityVersion", 0, 1));
            partCount = partCount + 1;
            message.AddRange(CreatePart("Name", 0, lamp.GetName(0)));
            partCount = partCount + 1;
            if (lamp.Name != null && lamp.Name.Translations != null)
            {
                // Each translation adds a further part with the same name whose Number is the
                // translation key, after the part with Number 0.
                foreach (int key in lamp.Name.Translations.Keys)
                {
                    message.AddRange(CreatePart("Name", key, lamp.GetName(key)));
                    partCount = partCount + 1;
                }
            }
            message.AddRange(CreatePart("Description", 0, lamp.GetDescription(0)));
            partCount = partCount + 1;
            if (lamp.Description != null && lamp.Description.Translations != null)
            {
                foreach (int key in lamp.Description.Translations.Keys)
                {
                    message.AddRange(CreatePart("Description", key, lamp.GetDescription(key)));
                    partCount = partCount + 1;
                }
            }
            // The CreatePart overload, and so the value encoding, is chosen by the compile-time
            // type of each lamp property.
            message.AddRange(CreatePart("GTIN", 0, lamp.EanGtin));
            partCount = partCount + 1;
            message.AddRange(CreatePart("ILCOS", 0, lamp.LampData.ILCOS));
            partCount = partCount + 1;
            message.AddRange(CreatePart("CRI", 0, lamp.LampData.ColorIndex));
            partCount = partCount + 1;
            message.AddRange(CreatePart("Manufacturer", 0, lamp.LampData.Manufacturer));
            partCount = partCount + 1;
            message.AddRange(CreatePart("LifeTime", 0, lamp.LampData.LifeTime));
            partCount = partCount + 1;
            if (lamp.LampMFs != null)
            {
                int j = 0;
                // LampMF parts are numbered 0, 1, 2 and so on in enumeration order, each holding
                // three doubles as a 24-byte value.
                foreach (LampMF lmf in lamp.LampMFs)
                {
                    message.AddRange(
                        CreatePart("LampMF", j,
                        new double[] { lmf.BurningTime, lmf.LumenMaintenanceFactor, lmf.SurvivalFactor }));
                    partCount = partCount + 1;
                    j++;
                }
            }
            message.AddRange(CreatePart("Power", 0, lamp.LampData.Power));
            partCount = partCount + 1;
            message.AddRange(CreatePart("Voltage", 0, lamp.LampData.Voltage));
            partCount = partCount + 1;
            message.AddRange(CreatePart("Flux", 0, lamp.LampData.Flux));
            partCount = partCount + 1;
            message.AddRange(CreatePart("Socket", 0, lamp.LampData.SocketType));
            partCount = partCount + 1;

            // The header can only be made once the body is complete, since it stores body length +
            // 48; it is then inserted at the front, with 2000 as the message type.
            byte[] header = CreateHeader(message.ToArray(), 2000, partCount);
            message.InsertRange(0, header);

            return message.ToArray();
        }
    }
}
