// Stand-in for the remote application server (the real one is a separate program with its database):
// hosts IKBpProraWCF in memory, answering from the inputs and the session, one console line per call.
using KactusDiscovery;
using KBpProraBD.ServiceReference;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKBpProraWCF
    {
        static readonly ConcurrentDictionary<string, List<object[]>> Providers = new ConcurrentDictionary<string, List<object[]>>();
        readonly Dictionary<string, object[]> paramsKept = new Dictionary<string, object[]>();
        string user;
        object company;

        static string Text(object value)
        {
            var array = value as object[];
            return array == null ? (value == null ? "null" : value is string ? "\"" + value + "\"" : value.ToString())
                : "[" + string.Join(", ", array.Select(Text)) + "]";
        }

        void Call(string member, params object[] inputs)
        {
            Console.WriteLine("{0} {1}({2})", user ?? "-", member, string.Join(", ", inputs.Select(Text)));
            if (user == null && member != "ProgramLogin")
                throw new FaultException(member + ": no login in this session");
        }

        static object First(object[] data)
        {
            return data != null && data.Length > 0 ? data[0] : null;
        }

        static List<object[]> Rows(string ProviderName)
        {
            List<object[]> rows;
            if (ProviderName == null || !Providers.TryGetValue(ProviderName, out rows))
                throw new FaultException("Provider " + ProviderName + " does not exist");
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            var rows = Providers.GetOrAdd(ProviderName, name => new List<object[]>());
            var rejected = new List<object>();
            foreach (var item in (Delta as object[]) ?? new[] { Delta })
            {
                if (item is object[])
                    lock (rows) rows.Add((object[])item);
                else
                    rejected.Add(item);
            }
            ErrorCount = rejected.Count;
            return ErrorCount == 0 ? null : rejected.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            if (CommandText == null)
                throw new FaultException("AS_GetRecords: CommandText is null");
            var rows = Rows(ProviderName);
            paramsKept[ProviderName] = Params;
            object[] records;
            lock (rows) records = (Count < 0 ? rows : rows.Take(Count)).ToArray<object>();
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            var rows = Rows(ProviderName);
            lock (rows) return rows.Where(row => Data != null && Data.Contains(row[0])).ToArray<object>();
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", Providers.Keys.OrderBy(name => name));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            Rows(ProviderName);
            object[] kept;
            return paramsKept.TryGetValue(ProviderName, out kept) ? kept : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            var rows = Rows(ProviderName);
            var key = Row is object[] ? ((object[])Row)[0] : Row;
            lock (rows) return rows.FirstOrDefault(row => Equals(row[0], key));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            var rows = Rows(ProviderName);
            var keys = (Params as object[]) ?? new[] { Params };
            lock (rows) OwnerData = rows.RemoveAll(row => keys.Contains(row[0]));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", pDataIN);
            var name = First(pDataIN) as string;
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(name))
            {
                pStError = "Login refused: no user given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = new object[] { user, company }.Concat(pDataIN ?? new object[0]).ToArray();
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = (pArrPrograma ?? new object[0]).Select(program => (object)(pStParams + "\\" + pStTipUsua + "\\" + program + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN == null ? 0 : pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
            company = First(pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            var statement = First(pDataIN) as string;
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrWhiteSpace(statement))
            {
                pStError = "EjecutarSQL: empty statement";
                return 1;
            }
            pDataOUT = new object[] { company, statement.Trim() };
            return 0;
        }
    }

    public static class Program
    {
        /// <summary>Opens the service on net.tcp://localhost:port/IKBpProraWCF.</summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServerService));
            var endpoint = host.AddServiceEndpoint(typeof(IKBpProraWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKBpProraWCF");
            KnownTypesOperationBehavior.Apply(endpoint);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            var host = Open(int.Parse(args[0]));
            Console.WriteLine("Listening on net.tcp://localhost:{0}/IKBpProraWCF; Enter stops it", args[0]);
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            host.Close();
        }
    }
}
