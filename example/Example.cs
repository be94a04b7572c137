/*
 * Connects a KNmPrAuT to the application server named by the arguments, logs in, and then prints
 * the answers to a date query, the provider names, one provider's records and one SQL statement.
 * Set_Appserver has to come first. A failed login ends the run with exit code 1, before any other
 * call is made.
 */
using System;
using System.Linq;
using KNmPrAuTBD;

namespace Example {
    /// <summary>
    /// Plays the COM client's part: Example.exe host:port service user password provider sql
    /// </summary>
    public static class Program {
        private static string Texto(object valor) {
            var arreglo = valor as object[];
            // Nested arrays print recursively, so {1, {"a"}} becomes "{ 1, { a } }". A null
            // element prints as an empty string, through Convert.ToString.
            return arreglo == null ? Convert.ToString(valor) : "{ " + string.Join(", ", arreglo.Select(Texto)) + " }";
        }

        public static int Main(string[] args) {
            using (var servidor = new KNmPrAuT()) {
                servidor.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                var login = servidor.ProgramLogin(new object[] {args[2], args[3]}, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + Texto(dataOut) + " " + error);
                if (login != 0)
                    return 1;
                Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: " + servidor.AS_GetProviderNames());
                int recsOut;
                object parametros = DBNull.Value, ownerData = null;
                var registros = servidor.AS_GetRecords(args[4], -1, out recsOut, 0, null, ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " " + Texto(registros));
                var sql = servidor.EjecutarSQL(new object[] {args[5]}, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + sql + " " + Texto(dataOut) + " " + error);
            }
            return 0;
        }
    }
}
