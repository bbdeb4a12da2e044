using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Synchronization.Tests
{
    /// <summary>
    /// Runs Program.Main against the settings row in MariaDB and the device API stand-in. One
    /// class, so that the tests don't share the port at once.
    /// </summary>
    public class SyncTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance, and xUnit builds one instance per test, so each test reads only
        /// its own log entries.
        /// </summary>
        private string LogFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private DeviceApi Api;

        public SyncTests()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + LogFolder);
            // Main waits for Enter after a completed sync.
            Console.SetIn(new StringReader(""));
        }

        public void Dispose()
        {
            // The ?. is needed because SettingsRowIsChosenByIsMainAPI never starts the API.
            Api?.Stop();
            if (Directory.Exists(LogFolder))
            {
                Directory.Delete(LogFolder, true);
            }
            File.Delete(ConfigurationManager.AppSettings["Path"]);
        }

        private void StartApi(string password)
        {
            DataRow row = new Program().GetBiostar_APIDetails(1).Rows[0];
            Api = new DeviceApi(row["APIURL"].ToString(), row["BiostarUsername"].ToString(), password ?? row["BiostarPassword"].ToString());
            Api.Start();
        }

        private void RunMain(string csv)
        {
            File.WriteAllText(ConfigurationManager.AppSettings["Path"], csv);
            // Main is private, so it is reached by reflection, and anything it throws arrives
            // wrapped in TargetInvocationException.
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
        }

        private string EventLogText()
        {
            return string.Join("\n", Directory.GetFiles(LogFolder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
        }

        [Fact]
        public void SyncJobPostsTheReadersUnderTheLoginSession()
        {
            StartApi(null);

            RunMain("Terminal_ReaderID,Name\n101,Front\n102,Back\n");

            // Single fails unless exactly one login session was opened, and its ids must match the
            // CSV values in row order.
            Assert.Equal(new[] { "101", "102" }, Api.Sessions.Single().Value);
            Assert.Contains("Sync Device has been completed", EventLogText());
        }

        [Fact]
        public void RefusedLoginTakesNoReaders()
        {
            StartApi("wrong password");

            RunMain("Terminal_ReaderID\n101\n");

            Assert.Empty(Api.Sessions);
            Assert.Contains("GetSessionID(); Error:", EventLogText());
        }

        [Fact]
        public void LoginSendsAPasswordWithAQuoteAndABackslash()
        {
            StartApi("pa\"ss\\word");
            DataRow row = new Program().GetBiostar_APIDetails(1).Rows[0];

            string sessionID = new Program().GetSessionID(row["BiostarUsername"].ToString(), "pa\"ss\\word", row["APIURL"].ToString());

            Assert.True(Api.Sessions.ContainsKey(sessionID));
        }

        [Fact]
        public void ShortCsvLineStopsTheRunBeforeAnyRequest()
        {
            StartApi(null);

            // The second line lacks the Name field, so the run throws, and the empty Sessions
            // shows that no login was attempted.
            Exception ex = Assert.Throws<TargetInvocationException>(() => RunMain("Terminal_ReaderID,Name\n101\n"));

            Assert.IsType<IndexOutOfRangeException>(ex.InnerException);
            Assert.Empty(Api.Sessions);
        }

        [Fact]
        public void SettingsRowIsChosenByIsMainAPI()
        {
            // Asking with 0 must find no row, though the same table gives a row for 1.
            Assert.Equal(0, new Program().GetBiostar_APIDetails(0).Rows.Count);
        }
    }
}
