/*
 * Sends the reader IDs listed in a CSV file to a device sync endpoint of a web API. Main parses
 * the file named by the Path app setting, then builds a Program, whose field initializers read the
 * connection string. It calls GetAPIDetails before SyncEmployeesWithBiostarDevices, because the
 * first fills the APIURL, Username, Password and SessionID fields that the second reads. API
 * details come from the Proc_TA_BiostarAPI stored procedure and the session ID from a login POST,
 * and the reader IDs go out as one JSON POST. Failures are written to the Windows event log under
 * a fixed source name.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Net;
using System.Net.Security;
using System.Diagnostics;

namespace Synchronization
{
    class Program
    {
        private string APIURL = "";
        private string SessionID = "";
        private string Username = "";
        private string Password = "";
        private EventFile Evnt = new EventFile();
        DataFunction objDatafunction = new DataFunction();
        static void Main(string[] args)
        {
            string inputSource = System.Configuration.ConfigurationSettings.AppSettings["Path"].ToString();//Set the path to the CSV file which needs to be processed.

            // Errors while parsing are not caught, so a missing or malformed file ends the program
            // before any database or web call.
            DataTable csvData = GetFileReader(inputSource);

            Program ObjBiostarDevices = new Program();

            DataTable dtAPIDetails = ObjBiostarDevices.GetAPIDetails();

            ObjBiostarDevices.SyncEmployeesWithBiostarDevices(dtAPIDetails, csvData);
        }
        public DataTable GetAPIDetails()
        {
            DataTable dtAPIDetails = new DataTable();
            // A non-empty SessionID skips the lookup and returns an empty table; a fresh Program
            // starts with an empty SessionID, so the call from Main always takes the else branch.
            if (SessionID != "")
            {
            }
            else
            {
                dtAPIDetails = this.GetBiostar_APIDetails(1);
                // Only the first row is used; with no rows the fields stay empty and no login is
                // attempted.
                if (dtAPIDetails.Rows.Count > 0)
                {
                    APIURL = Convert.ToString(dtAPIDetails.Rows[0]["APIURL"]);
                    Username = Convert.ToString(dtAPIDetails.Rows[0]["BiostarUsername"]);
                    Password = Convert.ToString(dtAPIDetails.Rows[0]["BiostarPassword"]);
                    // On failure GetSessionID returns the text "error", and the sync then sends
                    // nothing.
                    SessionID = GetSessionID(Username, Password, APIURL);
                }
            }
            return dtAPIDetails;
        }
        /// <summary>
        /// Splits every line on commas with no handling of quotes, so a quoted field that contains
        /// a comma shifts the columns.
        /// </summary>
        static private DataTable GetFileReader(string strFilePath)
        {
            // An empty file makes the first ReadLine return null, and the Split on it throws.
            DataTable csvData = new DataTable();

            //Open the file in a stream reader.
            using (StreamReader s = new StreamReader(strFilePath))
            {
                //Split the first line into the columns       
                string[] headers = s.ReadLine().Split(',');

                //Add the new DataColumn objects to the table.
                foreach (string header in headers)
                {
                    csvData.Columns.Add(header);
                }

                // A blank line splits into a single empty field: with one header it becomes a row
                // holding an empty value, and with more headers it throws.
                while (!s.EndOfStream)
                {
                    //Read each CSV line into a string array.
                    string[] rows = s.ReadLine().Split(',');

                    //Creates new DataRow objects and add to the DataTable
                    DataRow dr = csvData.NewRow();
                    for (int i = 0; i < headers.Length; i++)
                    {
                        dr[i] = rows[i];
                        
                        
                        
                    }
                    csvData.Rows.Add(dr);
                }
            }
            return csvData;
        }
        /// <summary>
        /// Parameter order follows the procedure, because OLE DB binds by position. If the query
        /// fails, the error is logged and thrown again.
        /// </summary>
        public DataTable GetBiostar_APIDetails(int isMainAPI)
        {
            DataSet dsAPIDetails = new DataSet();
            try
            {

                // Only the tag and isMainAPI carry values; the other fields are sent as empty
                // strings, and isMainAPI is sent as its decimal text.
                OleDbParameter prmtag = new OleDbParameter("@tag", 'S');
                OleDbParameter prmAPIID = new OleDbParameter("@APIID", string.Empty);
                OleDbParameter prmAPIURL = new OleDbParameter("@APIURL", string.Empty);
                OleDbParameter prmBiostarUsername = new OleDbParameter("@BiostarUsername", string.Empty);
                OleDbParameter prmBiostarPassword = new OleDbParameter("@BiostarPassword", string.Empty);
                OleDbParameter prmCreatedby = new OleDbParameter("@Createdby", string.Empty);
                OleDbParameter prmisMainAPI = new OleDbParameter("@isMainAPI", isMainAPI.ToString());
                OleDbParameter[] paraSearch = { prmtag, prmAPIID, prmAPIURL, prmBiostarUsername, prmBiostarPassword, prmCreatedby, prmisMainAPI };
                dsAPIDetails = objDatafunction.SelectDatas(paraSearch, "Proc_TA_BiostarAPI");
               
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("TCV2.9SyncAttendanceService", "GetBiostar_APIDetails; Error : " + ex.ToString());
                throw;
            }
            // The first result set is returned; if the procedure yields none, this index throws
            // outside the try and is not logged.
            return dsAPIDetails.Tables[0];
        }
        /// <summary>
        /// The CSV must have a Terminal_ReaderID column. An empty CSV or a failed login sends
        /// nothing. For readers 101 and 102 the body is { "DeviceCollection": { "total": "2", "rows":
        /// [{ "id": "101" },{ "id": "102" }]}}.
        /// </summary>
        public void SyncEmployeesWithBiostarDevices(DataTable dtAPIdetails, DataTable dtdevice)
        {
            try
            {
                int TotalRows = 0;

                // A SessionID left empty because no API row was found also passes this check.
                if (dtdevice.Rows.Count > 0 && SessionID != "error")
                {
                    string strpostData = "";

                    TotalRows = dtdevice.Rows.Count;
                    strpostData = "{ \"DeviceCollection\": { \"total\": \"" + TotalRows + "\"";
                    strpostData += ", \"rows\": [";

                    for (int i = 0; i < dtdevice.Rows.Count; i++)
                    {
                        // The ID text goes into the JSON without escaping, so it must hold no
                        // quote or backslash; a missing Terminal_ReaderID column throws here and
                        // is logged by the catch below.
                        strpostData += "{ \"id\": \"" + dtdevice.Rows[i]["Terminal_ReaderID"].ToString() + "\" }";
                        // A comma follows every entry except the last, which keeps the array valid
                        // JSON.
                        if (i != TotalRows - 1)      
                        { strpostData += ","; }
                    }

                    strpostData += "]}}";

                    syncEmployeesWithBiostarDevicesUsingAPI(strpostData, Username, Password, APIURL, SessionID);
                }

            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("TCV2.9SyncAttendanceService", "SyncEmployeesWithBiostarDevices();" + "Error Line No:126, Error:" + ex.ToString());
            }

        }

        /// <summary>
        /// Posts the prepared JSON with the session header and waits for the reply; UserName and
        /// Password are not used here.
        /// </summary>
        public string syncEmployeesWithBiostarDevicesUsingAPI(string postData, string UserName, string Password, string APIURL, string sessionID)
        {
            try
            {
                // Progress messages are written as Error entries, because WriteErrorToEventLog
                // always uses that entry type.
                WriteErrorToEventLog("TCV2.9SyncAttendanceService", "Sync Device is started On:" + DateTime.Now.ToString());
                WriteErrorToEventLog("TCV2.9SyncAttendanceService", "line No:143;" + "postData:" + postData);
                string ContentType = "application/json";


                // ServicePointManager settings are process-wide, so this callback and protocol
                // list govern every HTTPS request the process makes, including the login.
                ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateServerCertificate);
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // APIURL must end with a slash: a base ending in api/ gives api/devices/sync.
                string objUrl = APIURL + "devices/sync";

                //Create the web request  
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(objUrl);

                // Set type to POST  
                request.ContentType = ContentType;
                request.Accept = ContentType;
                // The bs-session-id header carries the session returned by GetSessionID.
                request.Headers.Add("bs-session-id", sessionID);

                request.Method = "POST";
                request.KeepAlive = false;

                // Create the data we want to send  
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                // Get the request stream.  
                Stream dataStream = request.GetRequestStream();

                // Write the data to the request stream.  
                dataStream.Write(byteArray, 0, byteArray.Length);

                // Close the Stream object.  
                dataStream.Close();

                using (var reqStream = request.GetRequestStream())
                { }

                // GetResponse waits for the server; an error status such as 401 raises a
                // WebException, which the catch logs.
                using (WebResponse response = request.GetResponse( ))
                { }

                WriteErrorToEventLog("TCV2.9SyncAttendanceService", "Sync Device has been completed On:" + DateTime.Now.ToString());
                // Blocks until a line is read from the console, so an unattended run waits here
                // after a successful sync.
                System.Console.ReadLine();
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("TCV2.9SyncAttendanceService", "Error On API Connection" + ex.ToString());
            }
            // Returns "error" whether or not the post succeeded; the caller ignores the result.
            return "error";
        }

        /// <summary>
        /// Prefixes the message with the caller's file and line, then writes it as an Error entry
        /// whose event ID is that line number.
        /// </summary>
        public static void WriteErrorToEventLog(string applicationName, string msg)
        {

            // Frame 1 is the caller; without debugging symbols the file name is null and the line
            // is 0.
            StackFrame sFr = new StackFrame(1, true);
            int lineno = sFr.GetFileLineNumber();
            string finalError = sFr.GetFileName() + "\r\n";
            finalError += "Line: " + lineno.ToString() + "\r\n";
            finalError += msg;
            if (!EventLog.SourceExists("TCV2.9SyncAttendanceService"))
            {
                EventLog.CreateEventSource("TCV2.9SyncAttendanceService", "TCV2.9SyncAttendanceService");
            }
            EventLog.WriteEntry("TCV2.9SyncAttendanceService", finalError, EventLogEntryType.Error, lineno);
        }

        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when the chain, name and availability checks all passed.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Logs in and returns the bs-session-id response header, or the text "error" when any step
        /// throws, such as on a rejected login.
        /// </summary>
        public string GetSessionID(string Username, string Password, string APIURL)
        {
            try
            {
                string httpSessionID = null;
                string ContentType = "application/json";

                // JavaScriptStringEncode escapes quotes and backslashes, so the credentials cannot
                // break the JSON body.
                string postData = "{ \"User\": { \"login_id\": \""
                                    + System.Web.HttpUtility.JavaScriptStringEncode(Username) + "\", \"password\": \""
                                    + System.Web.HttpUtility.JavaScriptStringEncode(Password) + "\" }}";

                ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateServerCertificate);
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                String objUrl = APIURL + "login";
                //Create the web request             

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(objUrl);

                // Set type to POST  
                request.ContentType = ContentType;
                request.Method = "POST";
                request.KeepAlive = false;

                // Create the data we want to send  
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                // Get the request stream.  
                Stream dataStream = request.GetRequestStream();

                // Write the data to the request stream.  
                dataStream.Write(byteArray, 0, byteArray.Length);

                // Close the Stream object.  
                dataStream.Close();

                HttpWebResponse httpWebRes = (HttpWebResponse)request.GetResponse();

                httpSessionID = httpWebRes.GetResponseHeader("bs-session-id");
                httpWebRes.Close();
                request.Abort();


                return httpSessionID;
            }
            catch (Exception ex)
            {
                WriteErrorToEventLog("TCV2.9SyncAttendanceService", "GetSessionID(); Error:" + ex.ToString());
            }
            return "error";
        }

    }

}
