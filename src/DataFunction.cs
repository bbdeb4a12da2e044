/*
 * Runs stored procedures over OLE DB and returns their results as a DataSet. The connection string
 * is read once in the constructor. Each SelectDatas call builds a new connection in the shared
 * connClass field, opens it, fills the DataSet through an adapter, then closes the connection and
 * disposes the command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace Synchronization
{
    class DataFunction
    {
        OleDbConnection connClass;
        String strDecryptedString = String.Empty;
        public DataFunction()
        {
            strDecryptedString = Cryptographys.GetDecryptedConnectionString();
        }
        public DataSet SelectDatas(OleDbParameter[] paramCol, string strCmd)
        {
            connClass = new OleDbConnection(strDecryptedString);
            OleDbCommand cmd;
            OleDbDataAdapter sda = new OleDbDataAdapter();
            DataSet ds = new DataSet();
            cmd = connClass.CreateCommand();
            cmd.Connection = connClass;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = strCmd;
            cmd.Parameters.AddRange(paramCol);
            // Zero removes the command timeout, so a long-running procedure waits indefinitely.
            cmd.CommandTimeout = 0;
            OpenCon(connClass);
            try
            {

                sda.SelectCommand = cmd;
                sda.Fill(ds);
                // Fill leaves a connection it did not open still open, hence the explicit close;
                // on this path CloseCon later finds it closed and skips it.
                sda.SelectCommand.Connection.Close();
                sda.SelectCommand.Dispose();
                sda.Dispose();
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseCon(connClass);
                // Clearing detaches the caller's parameter objects from this command.
                cmd.Parameters.Clear();
                cmd.Dispose();
            }


        }
        private void CloseCon(OleDbConnection connClass)
        {
            if (connClass.State == ConnectionState.Open)
            {
                connClass.Close(); connClass.Dispose();

            }
        }
        public void OpenCon(OleDbConnection ConnOpen)
        {
            if (ConnOpen.State == ConnectionState.Closed)
            {
                ConnOpen.Open();
            }
        }
    }
}
