/*
 * Reads the ConnectionString app setting into a private field when constructed.
 */
using System;
using System.Data.OleDb;

namespace Synchronization
{
    class EventFile
    {
        String constr = String.Empty;
        public EventFile()
        {
            constr = Cryptographys.GetDecryptedConnectionString();
        }
    }
}
