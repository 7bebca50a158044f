/*
 * Exception type carrying nothing beyond Exception, created without a message.
 */
using System;

namespace Structure
{
    public class DatabaseIsClosedExeption : Exception
    {
        public DatabaseIsClosedExeption()
        {
        }
    }
}
