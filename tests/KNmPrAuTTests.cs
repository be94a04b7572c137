using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPrAuTBD;
using Xunit;

namespace KNmPrAuTBD.Tests {
    /// <summary>
    /// Each test hosts the stand-in application server in this process and calls KNmPrAuT as the
    /// COM client would.
    /// </summary>
    public class KNmPrAuTTests : IDisposable {
        private const string Direccion = "127.0.0.1:8524";
        private const string Servicio = "KNmPrAuT";
        private const string Expirado = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// The host is started in a field initializer, so it is listening before any test body
        /// runs.
        /// </summary>
        private ServiceHost host = Iniciar();
        private readonly KNmPrAuT servidor = new KNmPrAuT();
        private object dataOut, ownerData;
        private string error;

        private static ServiceHost Iniciar() {
            return AppServer.AppServer.Start(Direccion, Servicio, "dspEmpleados", "dspCargos");
        }

        /// <summary>Drops every connection, as a restarted application server does.</summary>
        private void Reiniciar() {
            // Abort drops open sessions at once. The new host creates a fresh per-session instance
            // with no login, so the client's next call meets a session that has not signed in.
            host.Abort();
            host = Iniciar();
        }

        private int Conectar(string usuario) {
            servidor.Set_Appserver(Direccion, Servicio);
            return servidor.ProgramLogin(new object[] {usuario, "clave"}, out dataOut, out error);
        }

        /// <summary>Sets the current channel's timeout below the stand-in's delay, so the reply comes late.</summary>
        private void Retrasar() {
            AppServer.AppServer.Demora = TimeSpan.FromSeconds(2);
            // Reads the client's private field named "com" by reflection. If that field is
            // renamed, GetField returns null and this line throws NullReferenceException. The
            // change applies only to the channel that exists now, so Retrasar must run after
            // Conectar.
            var canal = typeof(KNmPrAuT).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(servidor);
            ((IContextChannel) canal).OperationTimeout = TimeSpan.FromSeconds(1);
        }

        public void Dispose() {
            // Demora is static, so it has to be reset here or every later test would wait two
            // seconds on each call.
            AppServer.AppServer.Demora = TimeSpan.Zero;
            host.Abort();
        }

        [Fact]
        public void CallBeforeSetAppserverRaisesComException() {
            Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLoginAnswersTheServer() {
            Assert.Equal(0, Conectar("ana"));
            Assert.Equal(new object[] {"ana"}, dataOut);
            Assert.Equal(1, Conectar(""));
            Assert.Equal("Usuario no indicado", error);
        }

        [Fact]
        public void ProgramLoginOnALostConnectionReturnsZeroWithTheError() {
            Conectar("ana");
            host.Abort();
            // With the host gone, the test expects login to report the failure through result 0,
            // dataOut 0 and a non-empty error, rather than by throwing.
            Assert.Equal(0, servidor.ProgramLogin(new object[] {"ana", "clave"}, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void AppliedUpdatesComeBackFromGetRecords() {
            Conectar("ana");
            int errores, registros;
            var delta = new object[] {"1001", "Ana"};
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("dspEmpleados", delta, 0, out errores, ref ownerData));
            object parametros = 5;
            var datos = (object[]) servidor.AS_GetRecords("dspEmpleados", -1, out registros, 0, null, ref parametros,
                ref ownerData);
            // Contains is used rather than equality because dspEmpleados may already hold records
            // from earlier tests.
            Assert.Contains(delta, datos);
            Assert.Equal(datos.Length, registros);
            // AS_GetParams returning {5} shows that the client sent the scalar 5 wrapped in a
            // one-element array. The ref argument is expected to come back as "".
            Assert.Equal("", parametros);
            Assert.Equal(new object[] {5}, servidor.AS_GetParams("dspEmpleados", ref ownerData));
        }

        [Fact]
        public void ProviderNamesAndExecutedParams() {
            Conectar("ana");
            Assert.Equal("dspEmpleados,dspCargos", servidor.AS_GetProviderNames());
            object parametros = new object[] {"x", 7};
            servidor.AS_Execute("dspCargos", "UPDATE", ref parametros, ref ownerData);
            Assert.Equal(new object[] {"x", 7}, servidor.AS_GetParams("dspCargos", ref ownerData));
        }

        [Fact]
        public void DbNullDataIsSentAsEmptyString() {
            Conectar("ana");
            Assert.Equal(new object[] {""}, servidor.AS_DataRequest("dspEmpleados", DBNull.Value));
            Assert.Equal(1, servidor.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] {""}, dataOut);
            Assert.Equal(new object[] {1, "a"},
                servidor.AS_RowRequest("dspEmpleados", new object[] {1, "a"}, 0, ref ownerData));
        }

        [Fact]
        public void ProgramCallsAnswerFromTheirInput() {
            Conectar("ana");
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            servidor.ActualizarSalidas("PRG01");
            servidor.AsignaEmpresa(new object[] {"E1"});
            servidor.BuscarPathProgramaArreglo(new object[] {"PRG01", "PRG02"}, "", "A", "ana", out dataOut);
            Assert.Equal(new object[] {"PRG01", "PRG02"}, dataOut);
            Assert.Equal(2, servidor.GenerarRMT(new object[] {"a", "b"}));
            Assert.Equal(1, servidor.EjecutarSQL(new object[] {"SELECT 1"}, out dataOut, out error));
            Assert.Equal(new object[] {"SELECT 1"}, dataOut);
            Assert.Equal(2, servidor.ExecRemoteFunction("Calcular", new object[] {1, 2}, out dataOut, out error));
            Assert.Equal(new object[] {1, 2}, dataOut);
            Assert.Equal(1, servidor.Progreso(new object[] {50}, out dataOut, out error));
            Assert.Equal("", error);
        }

        [Fact]
        public void DroppedConnectionReconnectsAndLogsInAgain() {
            Conectar("ana");
            Reiniciar();
            int registros;
            object parametros = DBNull.Value;
            Assert.IsType<object[]>(servidor.AS_GetRecords("dspCargos", -1, out registros, 0, "", ref parametros,
                ref ownerData));
            // Leaves the client with a failed login under an empty user.
            Conectar("");
            Reiniciar();
            Assert.Equal("Usuario no indicado",
                Assert.Throws<COMException>(() => servidor.Progreso(new object[] {1}, out dataOut, out error)).Message);
        }

        [Fact]
        public void DroppedConnectionIsNotRetriedByExecuteAndGeneric() {
            Conectar("ana");
            Reiniciar();
            object parametros = new object[] {1};
            // Unlike AS_GetRecords, AS_Execute is expected to fail after a restart instead of
            // reconnecting.
            Assert.Throws<COMException>(() => servidor.AS_Execute("dspCargos", "", ref parametros, ref ownerData));
            Conectar("ana");
            Reiniciar();
            // Generic is expected to fail with a message that contains the inactivity text in
            // Expirado.
            Assert.Contains(Expirado,
                Assert.Throws<COMException>(() => servidor.Generic(new object[] {1}, out dataOut)).Message);
        }

        [Fact]
        public void LateReplyIsNotSentAgainByApplyUpdatesAndEjecutarSql() {
            Conectar("ana");
            Retrasar();
            int errores;
            // The one-second timeout expires before the two-second reply, and the call is expected
            // to throw rather than be sent again.
            Assert.Throws<COMException>(() => servidor.AS_ApplyUpdates("dspCargos", new object[] {"C1"}, 0, out errores,
                ref ownerData));
            // Gives a fresh channel and login before the second case, because Retrasar changed
            // only the previous channel.
            Conectar("ana");
            Retrasar();
            Assert.Throws<COMException>(() => servidor.EjecutarSQL(new object[] {"UPDATE"}, out dataOut, out error));
        }

        [Fact]
        public void FaultsReachTheCallerAndTheChannelStays() {
            Conectar("ana");
            servidor.Set_Appserver(Direccion, Servicio);
            Assert.Equal("La sesión no ha sido iniciada",
                Assert.Throws<COMException>(() => servidor.AS_GetProviderNames()).Message);
            // The same channel still serves calls after a fault, so logging in again is enough to
            // continue.
            Assert.Equal(0, servidor.ProgramLogin(new object[] {"ana", "clave"}, out dataOut, out error));
            Assert.Equal("Proveedor desconocido: dspOtro",
                Assert.Throws<COMException>(() => servidor.AS_GetParams("dspOtro", ref ownerData)).Message);
            Assert.Equal("dspEmpleados,dspCargos", servidor.AS_GetProviderNames());
        }

        [Fact]
        public void DisposeReleasesTheChannel() {
            Conectar("ana");
            servidor.Dispose();
            // After Dispose, a call fails the same way as before Set_Appserver.
            Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
            Conectar("ana");
            host.Abort();
            // Dispose is expected not to throw even when the host has already gone.
            servidor.Dispose();
        }
    }
}
