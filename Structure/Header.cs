/*
 * Holds the fields of a 48-byte pipe message header: a 16-byte preamble, the total length, the
 * type, the version, a 16-byte checksum and the part count.
 */
using System;

namespace Structure
{
    public class Header
    {
        public byte[] Preamble
        {
            get;
            set;
        }

        public int MessageLength
        {
            get;
            set;
        }

        public int Type
        {
            get;
            set;
        }

        public int Version
        {
            get;
            set;
        }

        public byte[] CheckSum
        {
            get;
            set;
        }

        public int PartCount
        {
            get;
            set;
        }
    }
}
