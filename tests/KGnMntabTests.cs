using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KGnMntabBD.Tests
{
    /// <summary>
    /// The jobs of shared/JOBS.md, each called as the desktop application calls KGnMntab: object
    /// arrays in, DBNull.Value where COM passes Null.
    /// </summary>
    public class KGnMntabTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        public KGnMntabTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Fails the test unless EjecutarSQL returns 0, then casts the rows to an array whose
        /// elements are each one row as object[].
        /// </summary>
        private static object[] Sql(KGnMntab component, string sql)
        {
            object rows;
            string error;
            Assert.Equal(0, component.EjecutarSQL(new object[] { sql }, out rows, out error));
            return (object[])rows;
        }

        [Fact]
        public void SetAppserverConnectsToTheGivenHostAndPort()
        {
            using KGnMntab component = server.Connect(null);
            // The server reads the clock of this same machine, so a connected component gets a
            // time within a minute of now.
            Assert.True(Math.Abs((component.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
            // After repointing to port 1, the test expects no server there, so the next call fails
            // and comes back as COMException.
            component.Set_Appserver("localhost", "1");
            Assert.Throws<COMException>(() => component.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLoginReturnsTheServerDataOrItsRefusal()
        {
            using KGnMntab component = server.Connect(null);
            object data;
            string error;
            // The server echoes the user name as the login data, while an empty password gets code
            // 1 and the server's error text.
            Assert.Equal(0, component.ProgramLogin(new object[] { "ana", "secret" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, (object[])data);
            Assert.Equal(1, component.ProgramLogin(new object[] { "ana", "" }, out data, out error));
            Assert.Equal("Usuario o clave invalidos", error);
        }

        [Fact]
        public void CallsBeforeLoginComeBackAsComExceptionWithTheServerText()
        {
            using KGnMntab component = server.Connect(null);
            object rows;
            string error;
            // Connect(null) skips ProgramLogin, and the server refuses every operation except
            // ProgramLogin and BuscarFechaServidor; the fault text becomes the COMException
            // message.
            COMException e = Assert.Throws<COMException>(() => component.EjecutarSQL(new object[] { "SELECT 1" }, out rows, out error));
            Assert.Equal("Se requiere iniciar sesion antes de EjecutarSQL", e.Message);
            e = Assert.Throws<COMException>(() => component.AS_GetProviderNames());
            Assert.Equal("Se requiere iniciar sesion antes de AS_GetProviderNames", e.Message);
        }

        [Fact]
        public void GenericSendsDBNullAsAnEmptyString()
        {
            using KGnMntab component = server.Connect();
            object data;
            // The stub's Generic echoes its input and returns its length, so two elements give 2.
            Assert.Equal(2, component.Generic(new object[] { "a", 1 }, out data));
            Assert.Equal(new object[] { "a", 1 }, (object[])data);
            // DBNull reaches the server as a one-element array holding "", as the echoed data and
            // the count of 1 show.
            Assert.Equal(1, component.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, (object[])data);
        }

        [Fact]
        public void ActualizarSalidasAndGenerarRMTReachTheServer()
        {
            using KGnMntab component = server.Connect();
            component.ActualizarSalidas("PRG07");
            // The server prints the operation name, then its inputs in brackets, which proves this
            // call arrived even though it returns nothing.
            Assert.True(server.Served("ActualizarSalidas [PRG07]"));
            Assert.Equal(3, component.GenerarRMT(new object[] { "r", 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresaIsKeptForTheProgramPaths()
        {
            using KGnMntab component = server.Connect();
            // The per-session server instance keeps this company, so the later path call prefixes
            // each code with it: "E01" and "P1" give "E01/P1".
            component.AsignaEmpresa(new object[] { "E01" });
            object paths;
            component.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "A", "tester", out paths);
            Assert.Equal(new object[] { "E01/P1", "E01/P2" }, (object[])paths);
        }

        [Fact]
        public void EjecutarSQLAndListarTablasShowRowsTablesAndErrors()
        {
            using KGnMntab component = server.Connect();
            // Each test uses table names of its own because the class shares one server database.
            Sql(component, "CREATE TABLE sql_rows(a, b)");
            Sql(component, "INSERT INTO sql_rows VALUES (1, NULL)");
            // SQLite gives integers as long, hence 1L, and NULL comes back as null rather than
            // DBNull.
            Assert.Equal(new object[] { 1L, null }, (object[])Sql(component, "SELECT * FROM sql_rows")[0]);
            object rows;
            string error;
            // A misspelt statement returns code 1 with SQLite's message in error instead of
            // raising a fault.
            Assert.Equal(1, component.EjecutarSQL(new object[] { "SELEC 1" }, out rows, out error));
            Assert.Contains("syntax error", error);
            // The argument is a LIKE pattern on table names.
            Assert.Equal(0, component.ListarTablas(new object[] { "sql_r%" }, out rows, out error));
            Assert.Equal(new object[] { "sql_rows" }, (object[])rows);
        }

        [Fact]
        public void ProvidersGiveNamesParamsAndRecords()
        {
            using KGnMntab component = server.Connect();
            Sql(component, "CREATE TABLE provider_records(id, name)");
            Sql(component, "INSERT INTO provider_records VALUES (1, 'uno'), (2, 'dos')");
            // The names are all tables joined with commas, including other tests' tables, hence
            // Contains.
            Assert.Contains("provider_records", ((string)component.AS_GetProviderNames()).Split(','));
            object owner = null;
            Assert.Equal(new object[] { "id", "name" }, (object[])component.AS_GetParams("provider_records", ref owner));

            int count;
            object parameters = DBNull.Value;
            // With Count 1 the server stops after the first row and RecsOut reports 1. A null
            // CommandText selects the whole provider table.
            object[] records = (object[])component.AS_GetRecords("provider_records", 1, out count, 0, null, ref parameters, ref owner);
            Assert.Equal(1, count);
            Assert.Equal(new object[] { 1L, "uno" }, (object[])records[0]);
            // Params is passed by ref, and DBNull going in comes back as "".
            Assert.Equal("", parameters);

            parameters = 5;
            // Count 0 means no limit, so both rows return. CommandText replaces the default
            // SELECT.
            records = (object[])component.AS_GetRecords("provider_records", 0, out count, 0, "SELECT name FROM provider_records", ref parameters, ref owner);
            Assert.Equal(2, count);
            // The inputs print as provider, Count, Options, CommandText, Params and OwnerData;
            // Params of 5 arrives as [5], and the null owner prints empty.
            Assert.True(server.Served("AS_GetRecords [provider_records, 0, 0, SELECT name FROM provider_records, [5], ]"));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdatesStoresRowsAndAnswersDBNullWhenNoneFailed()
        {
            using KGnMntab component = server.Connect();
            Sql(component, "CREATE TABLE applied(id, name)");
            object owner = null;
            int errors;
            // When no row fails the server answers null, which the component hands back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, component.AS_ApplyUpdates("applied", new object[] { new object[] { 1, "uno" } }, 0, out errors, ref owner));
            Assert.Equal(0, errors);
            // One value for a two-column table makes the INSERT fail. Its message is collected,
            // ErrorCount is 1, and only the first row stays stored.
            object[] failed = (object[])component.AS_ApplyUpdates("applied", new object[] { new object[] { 2 } }, 0, out errors, ref owner);
            Assert.Equal(1, errors);
            Assert.Single(failed);
            Assert.Single(Sql(component, "SELECT * FROM applied"));
        }

        [Fact]
        public void AS_ExecuteRunsTheCommandWithItsParams()
        {
            using KGnMntab component = server.Connect();
            Sql(component, "CREATE TABLE executed(id)");
            object parameters = new object[] { 7 };
            object owner = null;
            // The ? takes the 7 from Params. On return, Params holds the number of rows changed:
            // 1.
            component.AS_Execute("executed", "INSERT INTO executed VALUES (?)", ref parameters, ref owner);
            Assert.Equal(1, parameters);
            Assert.Equal(new object[] { 7L }, (object[])Sql(component, "SELECT id FROM executed")[0]);
        }

        [Fact]
        public void DataAndRowRequestsReturnTheServerAnswer()
        {
            using KGnMntab component = server.Connect();
            // The server echoes Data, and DBNull arrives as [""], as the next line shows.
            Assert.Equal(new object[] { "d", 1 }, (object[])component.AS_DataRequest("p", new object[] { "d", 1 }));
            Assert.Equal(new object[] { "" }, (object[])component.AS_DataRequest("p", DBNull.Value));
            object owner = null;
            Assert.Equal(new object[] { 1, "fila" }, (object[])component.AS_RowRequest("p", new object[] { 1, "fila" }, 0, ref owner));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            // No using here: the test disposes explicitly, then expects a call to fail with a
            // message naming ObjectDisposedException.
            KGnMntab component = server.Connect();
            component.Dispose();
            COMException e = Assert.Throws<COMException>(() => component.BuscarFechaServidor());
            Assert.Contains("ObjectDisposedException", e.Message);
        }
    }

    /// <summary>
    /// The server drops the sessions: the retrying members log in again, EjecutarSQL and
    /// AS_ApplyUpdates log in again but send nothing twice, the others report it.
    /// </summary>
    public class LostSessionTests
    {
        [Fact]
        public void RetryingMembersLogInAgainAndTheOthersReportIt()
        {
            // This test needs a fixture of its own because Stop and Start drop every session, and
            // the restarted server's database starts empty.
            using (ServerFixture server = new ServerFixture())
            {
                KGnMntab sql = server.Connect();
                KGnMntab updates = server.Connect();
                KGnMntab records = server.Connect();
                KGnMntab execute = server.Connect();
                KGnMntab login = server.Connect();
                // All five sessions opened above are now gone, while the components still hold
                // their channels.
                server.Stop();
                server.Start();

                object rows;
                string error;
                // The first call after the drop throws, but the component logs in again with the
                // saved user and password, so the same statement then succeeds.
                Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "SELECT 1" }, out rows, out error));
                Assert.True(server.Served("ProgramLogin [tester, secret]"));
                Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out rows, out error));
                Assert.Equal(new object[] { 1L }, (object[])((object[])rows)[0]);

                int count;
                object owner = null;
                Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("applied", new object[] { new object[] { 1 } }, 0, out count, ref owner));
                object parameters = DBNull.Value;
                // AS_GetRecords logs in again and returns the one row of SELECT 2 without
                // throwing.
                records.AS_GetRecords("", 0, out count, 0, "SELECT 2", ref parameters, ref owner);
                Assert.Equal(1, count);

                parameters = null;
                Assert.Throws<COMException>(() => execute.AS_Execute("", "SELECT 3", ref parameters, ref owner));
                // ProgramLogin on the dropped session returns 1 with error text instead of
                // throwing.
                Assert.Equal(1, login.ProgramLogin(new object[] { "tester", "secret" }, out rows, out error));
                Assert.NotEmpty(error);

                server.Stop();
                // With the server stopped, even the retrying AS_GetRecords cannot log in again, so
                // it throws.
                Assert.Throws<COMException>(() => records.AS_GetRecords("", 0, out count, 0, "SELECT 2", ref parameters, ref owner));
            }
        }
    }
}
