// The COM client's part: Client.exe HOST PORT USER PASSWORD
using KBpProraBD;
using System;
using System.Linq;

namespace Client
{
    static class Program
    {
        static void Main(string[] args)
        {
            var server = new KBpProra();
            server.Set_Appserver(args[0], args[1]);
            object login;
            string error;
            // Only 0 counts as a login. On refusal the tests expect 1, with the server's text in
            // error, and later calls in that session fail.
            var result = server.ProgramLogin(new object[] { args[2], args[3] }, out login, out error);
            Console.WriteLine("ProgramLogin: {0} {1}", result, error);
            if (result == 0)
            {
                int errors, count;
                // owner goes by ref to both calls, so whatever the server writes back reaches the
                // next one. The tests expect DBNull parameters to reach the server as one empty
                // string, and the null CommandText below as an empty string.
                object owner = null, parameters = DBNull.Value;
                var delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                server.AS_ApplyUpdates("Empleados", delta, -1, out errors, ref owner);
                Console.WriteLine("AS_ApplyUpdates: {0} errors", errors);
                var rows = (object[])server.AS_GetRecords("Empleados", -1, out count, 0, null, ref parameters, ref owner);
                Console.WriteLine("AS_GetRecords: {0} rows", count);
                foreach (object[] row in rows)
                    Console.WriteLine("  " + string.Join(" | ", row.Select(value => value.ToString())));
                Console.WriteLine("BuscarFechaServidor: {0}", server.BuscarFechaServidor());
            }
            server.Dispose();
        }
    }
}
