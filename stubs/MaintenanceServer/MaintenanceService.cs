// Stand-in for the application server, not its logic: answers the maintenance contract from one
// SQLite database in memory, and with the plainest answer computed from the input where this
// repository doesn't show the server's logic.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KGnMntabBD.ServiceReference;
using Mono.Data.Sqlite;

namespace MaintenanceServer
{
    /// <summary>
    /// One instance per session: it keeps the session's user and company.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class MaintenanceService : IMaintenanceService
    {
        private static readonly SqliteConnection database = OpenDatabase();
        private string user;
        private object company;

        private static SqliteConnection OpenDatabase()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Prints the operation and its inputs, and refuses it while the session has no user.
        /// </summary>
        private void Serve(string operation, params object[] inputs)
        {
            Console.WriteLine(operation + " " + Show(inputs));
            if (user == null && operation != "BuscarFechaServidor" && operation != "ProgramLogin")
            {
                throw new FaultException("Se requiere iniciar sesion antes de " + operation);
            }
        }

        private static string Show(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "[" + string.Join(", ", array.Select(Show)) + "]";
        }

        /// <summary>
        /// The element at index as text, "" when the array is null or shorter.
        /// </summary>
        private static string Element(object[] array, int index)
        {
            return array != null && array.Length > index ? Convert.ToString(array[index]) : "";
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static SqliteCommand Command(string sql, object[] arguments)
        {
            SqliteCommand command = new SqliteCommand(sql, database);
            foreach (object argument in arguments ?? new object[0])
            {
                command.Parameters.Add(new SqliteParameter { Value = argument });
            }
            return command;
        }

        /// <summary>
        /// Runs sql and returns at most count rows when count > 0, each an object[] with DBNull as
        /// null.
        /// </summary>
        private static object[] Query(string sql, object[] arguments, int count)
        {
            lock (database)
            {
                List<object> rows = new List<object>();
                using (SqliteCommand command = Command(sql, arguments))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while ((count <= 0 || rows.Count < count) && reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                        {
                            row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                }
                return rows.ToArray();
            }
        }

        private static object[] Tables(string pattern)
        {
            string like = string.IsNullOrEmpty(pattern) ? "%" : pattern;
            return Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE ? ORDER BY name", new object[] { like }, 0).Select(row => ((object[])row)[0]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Serve("ProgramLogin", pDataIN);
            string name = Element(pDataIN, 0);
            string password = Element(pDataIN, 1);
            if (name == "" || password == "")
            {
                pDataOUT = null;
                pStError = "Usuario o clave invalidos";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Serve("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Serve("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Serve("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Serve("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)(company + "/" + code)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Serve("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Serve("AsignaEmpresa", pDataIN);
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Serve("EjecutarSQL", pDataIN);
            try
            {
                pDataOUT = Query(Convert.ToString(pDataIN[0]), null, 0);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public int ListarTablas(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Serve("ListarTablas", pDataIn);
            pDataOut = Tables(Element(pDataIn, 0));
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Serve("AS_GetProviderNames");
            return string.Join(",", Tables(""));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Serve("AS_GetParams", ProviderName, OwnerData);
            lock (database)
            {
                using (SqliteCommand command = Command("SELECT * FROM " + Quote(ProviderName) + " LIMIT 0", null))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    return Enumerable.Range(0, reader.FieldCount).Select(i => (object)reader.GetName(i)).ToArray();
                }
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Serve("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Quote(ProviderName) : CommandText;
            object[] rows = Query(sql, null, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Serve("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                string marks = string.Join(", ", row.Select(value => "?"));
                try
                {
                    Query("INSERT INTO " + Quote(ProviderName) + " VALUES (" + marks + ")", row, 0);
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Serve("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (database)
            {
                using (SqliteCommand command = Command(CommandText, Params as object[]))
                {
                    Params = command.ExecuteNonQuery();
                }
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Serve("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Serve("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }
    }
}
