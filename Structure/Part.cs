using System.Collections.Generic;

namespace Structure
{
    /// <summary>
    /// Represents structure managing data as stored in the pipe message.
    /// </summary>
    public class Part
    {
        /// <summary>
        /// Gets or sets Part's Name.
        /// </summary>
        public string PartName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Part's Number.
        /// </summary>
        public int Number
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Part's start index in the bytearray.
        /// </summary>
        public int StartIndex
        {
            // These offsets are plain values; nothing here ties them to PartLength, ValueLength or
            // the array bounds.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Part value start index in the bytearray.
        /// </summary>
        public int ValueStartIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Part length.
        /// </summary>
        public int PartLength
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets SubParts start index.
        /// </summary>
        public int StartIndexSubParts
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Part's SubParts. 
        /// </summary>
        public List<Part> SubParts
        {
            // No initializer, so SubParts is null until a caller assigns a list; check before
            // iterating.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Part's Value length in the array.
        /// </summary>
        public int ValueLength
        {
            get;
            set;
        }
    }
}
