/*
 * Runs the KBpProra client against the in-process AppServer host over net.tcp and checks each
 * member's answers, its argument conversions and how errors surface. xUnit builds one
 * ServerFixture for the whole class, so a single host on a free loopback port serves every test.
 * Each test still gets a fresh KBpProraTests instance with its own client, disposed when the test
 * ends. Most tests log in first, fill a provider and read it back, and Restart lets a test drop
 * every session.
 */
using KBpProraBD;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KBpProraBD.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so Port is chosen before Open binds
        /// the host to it.
        /// </summary>
        public readonly int Port = FreePort();
        public ServiceHost Host;

        public ServerFixture()
        {
            Host = AppServer.Program.Open(Port);
        }

        /// <summary>
        /// Binding port 0 lets the system pick an unused loopback port, and the listener is stopped
        /// at once so the host can take that port.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Closes the host, which drops every session, and opens it again on the same port.</summary>
        public void Restart()
        {
            Host.Close();
            Host = AppServer.Program.Open(Port);
        }

        /// <summary>
        /// Abort tears the host down at once, without the wait for sessions that Close in Restart
        /// allows.
        /// </summary>
        public void Dispose()
        {
            Host.Abort();
        }
    }

    /// <summary>
    /// The host is shared by every test of the class, so each test fills a provider name of its own
    /// and no count depends on which tests ran before. xUnit runs a class's tests one at a time, so
    /// a Restart cannot cut into another test's calls.
    /// </summary>
    public class KBpProraTests : IClassFixture<ServerFixture>, IDisposable
    {
        readonly ServerFixture server;
        readonly KBpProra client = new KBpProra();
        object owner;
        int count;

        public KBpProraTests(ServerFixture server)
        {
            this.server = server;
            client.Set_Appserver("localhost", server.Port.ToString());
        }

        public void Dispose()
        {
            client.Dispose();
        }

        void Login(string user = "ana")
        {
            object data;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { user, "clave" }, out data, out error));
        }

        /// <summary>
        /// Copies the rows into an object[] whose items are the rows, to serve as the delta.
        /// Expecting DBNull.Value means no row was rejected, since the client gives DBNull when the
        /// server answers null.
        /// </summary>
        void Fill(string provider, params object[][] rows)
        {
            int errors;
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates(provider, rows.Cast<object>().ToArray(), -1, out errors, ref owner));
        }

        /// <summary>
        /// Fetches every row, with Count -1 and DBNull parameters; the row count lands in the count
        /// field.
        /// </summary>
        object[] Records(string provider)
        {
            object parameters = DBNull.Value;
            return (object[])client.AS_GetRecords(provider, -1, out count, 0, "", ref parameters, ref owner);
        }

        [Fact]
        public void Set_Appserver_connects_to_the_host_and_port_given()
        {
            object data;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, data);
        }

        [Fact]
        public void ProgramLogin_refused_gives_1_and_the_server_text()
        {
            object data;
            string error;
            Assert.Equal(1, client.ProgramLogin(new object[] { "", "clave" }, out data, out error));
            Assert.Equal("Login refused: no user given", error);
            // After a refused login the session has no user, so the next call faults and the
            // client raises the fault's text as a COMException message.
            var ex = Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            Assert.Equal("AS_GetProviderNames: no login in this session", ex.Message);
        }

        [Fact]
        public void AS_GetProviderNames_lists_the_providers()
        {
            Login();
            Fill("Names", new object[] { 1 });
            // Uses Contains rather than Equal, because providers filled by other tests are listed
            // too.
            Assert.Contains("Names", ((string)client.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetRecords_returns_up_to_Count_rows_and_resets_Params()
        {
            Login();
            Fill("Records", new object[] { 1, "a" }, new object[] { 2, "b" }, new object[] { 3, "c" });
            object parameters = new object[] { 7, "x" };
            var rows = client.AS_GetRecords("Records", 2, out count, 0, "select", ref parameters, ref owner);
            // Count 2 of three rows gives the first two in insertion order, and the ref Params is
            // expected back as an empty string rather than the array that was sent.
            Assert.Equal(new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, rows);
            Assert.Equal(2, count);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_GetRecords_sends_null_CommandText_as_empty_and_DBNull_Params_as_one_empty_string()
        {
            Login();
            Fill("Nulls", new object[] { 1 });
            object parameters = DBNull.Value;
            client.AS_GetRecords("Nulls", -1, out count, 0, null, ref parameters, ref owner);
            // The host faults on a null CommandText, so getting one record proves that null went
            // out as text. The kept Params then show that DBNull went out as a single empty string
            // and the scalar 5 as a one-item array.
            Assert.Equal(1, count);
            Assert.Equal(new object[] { "" }, client.AS_GetParams("Nulls", ref owner));
            parameters = 5;
            client.AS_GetRecords("Nulls", -1, out count, 0, "", ref parameters, ref owner);
            Assert.Equal(new object[] { 5 }, client.AS_GetParams("Nulls", ref owner));
        }

        [Fact]
        public void AS_ApplyUpdates_counts_errors_and_gives_DBNull_when_the_server_returns_null()
        {
            Login();
            int errors;
            // The plain string "bad" is not a row, so it is rejected: errors is 1 and the answer
            // holds just that item. Row {1, "a"} is still stored, so the final count is 2.
            var rejected = client.AS_ApplyUpdates("Updates", new object[] { new object[] { 1, "a" }, "bad" }, -1, out errors, ref owner);
            Assert.Equal(1, errors);
            Assert.Equal(new object[] { "bad" }, rejected);
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Updates", new object[] { new object[] { 2, "b" } }, -1, out errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(2, Records("Updates").Length);
        }

        [Fact]
        public void AS_DataRequest_answers_from_the_data_and_sends_DBNull_as_one_empty_string()
        {
            Login();
            Fill("Requests", new object[] { 1, "a" }, new object[] { "", "blank" });
            Assert.Equal(new object[] { new object[] { 1, "a" } }, client.AS_DataRequest("Requests", new object[] { 1 }));
            // DBNull reaches the host as {""}, which matches the row whose key is the empty
            // string.
            Assert.Equal(new object[] { new object[] { "", "blank" } }, client.AS_DataRequest("Requests", DBNull.Value));
        }

        [Fact]
        public void AS_GetParams_gives_the_params_of_the_last_fetch()
        {
            Login();
            Fill("Params", new object[] { 1 });
            object parameters = new object[] { 7, "x" };
            client.AS_GetRecords("Params", -1, out count, 0, "", ref parameters, ref owner);
            Assert.Equal(new object[] { 7, "x" }, client.AS_GetParams("Params", ref owner));
        }

        [Fact]
        public void AS_RowRequest_returns_the_row_with_the_same_key()
        {
            Login();
            Fill("Rows", new object[] { 1, "a" }, new object[] { 2, "b" });
            // The key is the first item of the row sent, 2, which picks {2, "b"}.
            Assert.Equal(new object[] { 2, "b" }, client.AS_RowRequest("Rows", new object[] { 2 }, 0, ref owner));
        }

        [Fact]
        public void AS_Execute_acts_on_the_provider_with_its_params()
        {
            Login();
            Fill("Execute", new object[] { 1, "a" }, new object[] { 2, "b" });
            object parameters = new object[] { 1 };
            client.AS_Execute("Execute", "delete", ref parameters, ref owner);
            // owner comes back as the number of rows removed: key 1 removes {1, "a"}, leaving only
            // {2, "b"}.
            Assert.Equal(1, owner);
            Assert.Equal(new object[] { new object[] { 2, "b" } }, Records("Execute"));
        }

        [Fact]
        public void Generic_answers_with_the_session_and_sends_DBNull_as_one_empty_string()
        {
            Login("luis");
            object data;
            Assert.Equal(3, client.Generic(new object[] { "x" }, out data));
            // The output is the session's user and company followed by the inputs: "luis", then
            // null because no company was set, then "x", three items in all.
            Assert.Equal(new object[] { "luis", null, "x" }, data);
            client.Generic(DBNull.Value, out data);
            Assert.Equal(new object[] { "luis", null, "" }, data);
        }

        [Fact]
        public void BuscarFechaServidor_gives_the_server_date()
        {
            Login();
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_reaches_the_server()
        {
            // Logging in only after the first call checks both that the call reaches the host and
            // that it needs a session.
            var ex = Assert.Throws<COMException>(() => client.ActualizarSalidas("NOM001"));
            Assert.Equal("ActualizarSalidas: no login in this session", ex.Message);
            Login();
            client.ActualizarSalidas("NOM001");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_gives_one_path_per_program()
        {
            Login();
            object paths;
            client.BuscarPathProgramaArreglo(new object[] { "NOM", "PER" }, "C:\\Kactus", "A", "ana", out paths);
            // Each path joins the params text, the user type and the program name plus .exe with
            // backslashes, one path per program in order.
            Assert.Equal(new object[] { "C:\\Kactus\\A\\NOM.exe", "C:\\Kactus\\A\\PER.exe" }, paths);
        }

        [Fact]
        public void GenerarRMT_answers_from_its_input()
        {
            Login();
            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa_sets_the_company_of_the_session()
        {
            Login();
            client.AsignaEmpresa(new object[] { "E01" });
            object data;
            client.Generic(new object[0], out data);
            Assert.Equal(new object[] { "ana", "E01" }, data);
        }

        [Fact]
        public void EjecutarSQL_runs_a_statement_and_refuses_an_empty_one()
        {
            Login();
            object data;
            string error;
            Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1 " }, out data, out error));
            // The statement comes back trimmed, after the company, which is null here.
            Assert.Equal(new object[] { null, "select 1" }, data);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out data, out error));
            Assert.Equal("EjecutarSQL: empty statement", error);
        }

        [Fact]
        public void A_dropped_session_is_rebuilt_for_the_members_that_retry()
        {
            // Each Restart drops the session. AS_GetRecords and EjecutarSQL are expected to get
            // past that on their own, and the row filled before the first Restart is still found.
            // Generic is expected to fail with the client's text asking the user to log in again.
            Login("eva");
            Fill("Dropped", new object[] { 1 });
            server.Restart();
            Assert.Single(Records("Dropped"));
            server.Restart();
            object data;
            string error;
            Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out data, out error));
            server.Restart();
            var ex = Assert.Throws<COMException>(() => client.Generic(new object[0], out data));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void Faults_reach_the_client_as_COMException()
        {
            Login();
            object parameters = "";
            var fault = Assert.Throws<COMException>(() => client.AS_GetRecords("Missing", -1, out count, 0, "", ref parameters, ref owner));
            Assert.Equal("Provider Missing does not exist", fault.Message);
            // A string where an array is expected fails with an InvalidCastException, and that
            // error also arrives as a COMException whose message starts with the exception's type
            // name.
            var local = Assert.Throws<COMException>(() => client.GenerarRMT("not an array"));
            Assert.StartsWith("System.InvalidCastException", local.Message);
        }

        [Fact]
        public void Dispose_closes_the_connection()
        {
            Login();
            // The class's Dispose disposes this client once more after the test, so a second
            // Dispose must not throw.
            client.Dispose();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
