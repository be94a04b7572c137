// Stand-in for the application server: it hosts IKNmPrAuTWCF on net.tcp and answers every call from
// the call's own input, with providers kept in memory. It has no database and no real sign-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPrAuTBD.ServiceReference;

namespace AppServer {
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmPrAuTWCF {
        private class Proveedor {
            public readonly List<object> Registros = new List<object>();
            public object Params;
        }

        private static readonly Dictionary<string, Proveedor> proveedores = new Dictionary<string, Proveedor>();
        private string usuario;

        /// <summary>How long each call waits before its work, as a busy server does.</summary>
        public static TimeSpan Demora = TimeSpan.Zero;

        public static void Main(string[] args) {
            var host = Start(args[0], args[1], args.Skip(2).ToArray());
            Console.WriteLine("Servidor escuchando en net.tcp://" + args[0] + "/" + args[1]);
            Console.In.ReadToEnd();
            host.Close();
        }

        /// <summary>Opens the service at net.tcp://{hostPort}/{service} with the given providers.</summary>
        public static ServiceHost Start(string hostPort, string service, params string[] nombres) {
            lock (proveedores)
                foreach (var nombre in nombres.Where(n => !proveedores.ContainsKey(n)))
                    proveedores[nombre] = new Proveedor();
            var host = new ServiceHost(typeof(AppServer));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmPrAuTWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + hostPort + "/" + service);
            KnownTypesBehavior.Apply(endpoint.Contract);
            host.Open();
            return host;
        }

        private static string Texto(object valor) {
            var arreglo = valor as object[];
            return arreglo == null ? valor == null ? "null" : valor.ToString()
                : "{ " + string.Join(", ", arreglo.Select(Texto)) + " }";
        }

        /// <summary>Writes the call's line and refuses it when the session has not logged in.</summary>
        private void Llamada(string operacion, params object[] argumentos) {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            Thread.Sleep(Demora);
            if (usuario == null)
                throw new FaultException("La sesión no ha sido iniciada");
        }

        private Proveedor Buscar(string nombre) {
            lock (proveedores)
                if (proveedores.ContainsKey(nombre))
                    return proveedores[nombre];
            throw new FaultException("Proveedor desconocido: " + nombre);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData) {
            Llamada("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            var proveedor = Buscar(ProviderName);
            lock (proveedor)
                proveedor.Registros.Add(Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object[] Params, ref object OwnerData) {
            Llamada("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            var proveedor = Buscar(ProviderName);
            lock (proveedor) {
                var registros = (Count == -1 ? proveedor.Registros : proveedor.Registros.Take(Count)).ToArray();
                proveedor.Params = Params;
                RecsOut = registros.Length;
                return registros;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data) {
            Llamada("AS_DataRequest", ProviderName, Data);
            Buscar(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames() {
            Llamada("AS_GetProviderNames");
            lock (proveedores)
                return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            Llamada("AS_GetParams", ProviderName, OwnerData);
            return Buscar(ProviderName).Params;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            Llamada("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            Buscar(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            Llamada("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Buscar(ProviderName).Params = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            Console.WriteLine("ProgramLogin(" + Texto(pDataIN) + ")");
            var usuarioPedido = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            pDataOUT = null;
            if (string.IsNullOrEmpty(usuarioPedido)) {
                pStError = "Usuario no indicado";
                return 1;
            }
            usuario = usuarioPedido;
            pDataOUT = new object[] {usuario};
            pStError = "";
            return 0;
        }

        private static int Devolver(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            string pStError;
            Llamada("Generic", (object) pDataIN);
            return Devolver(pDataIN, out pDataOUT, out pStError);
        }

        public DateTime BuscarFechaServidor() {
            Llamada("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg) {
            Llamada("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object[] pDataOUT) {
            Llamada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN) {
            Llamada("GenerarRMT", (object) pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN) {
            Llamada("AsignaEmpresa", (object) pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            Llamada("EjecutarSQL", (object) pDataIN);
            return Devolver(pDataIN, out pDataOUT, out pStError);
        }

        public int ExecRemoteFunction(string FunctionName, object[] pDataIn, out object[] pDataOut, out string pStError) {
            Llamada("ExecRemoteFunction", FunctionName, pDataIn);
            return Devolver(pDataIn, out pDataOut, out pStError);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError) {
            Llamada("Progreso", (object) pDataIn);
            return Devolver(pDataIn, out pDataOut, out pStError);
        }
    }
}
