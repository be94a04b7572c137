/*
 * Exposes server calls to COM clients as a thin proxy over a WCF session channel of type
 * IKNmPrAuTWCF. Set_Appserver builds the channel and ProgramLogin opens the session, and both keep
 * their inputs in fields so InicializaServer can later rebuild the channel and log in again with
 * the same values. Most methods convert COM variants into object arrays, forward the call, and
 * turn WCF exceptions into COMException. Some react to a dropped channel by reconnecting and
 * repeating the call once, while others only report the failure. Dispose closes or aborts the
 * current channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPrAuTBD.ServiceReference;
using KactusDiscovery;
using Midas;

namespace KNmPrAuTBD {
    /// <summary>
    /// COM clients create the object through this ProgId and Guid, so changing either breaks
    /// existing registrations.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("6AC99FC6-5FFD-49EE-A24C-8230F1F96463"),
     ProgId("KNmPrAuTBD.KNmPrAuT")]
    public class KNmPrAuT : IKNmPrAuT, IAppServer, IDisposable {
        /// <summary>
        /// Appended after the exception type name when a call times out or loses its connection, so
        /// the COM user is told to sign in again.
        /// </summary>
        private readonly string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Current WCF session channel, null until Set_Appserver runs; until then every forwarded
        /// call raises NullReferenceException, which the general catch reports as COMException.
        /// </summary>
        private IKNmPrAuTWCF com;
        /// <summary>
        /// Last arguments given to Set_Appserver, replayed by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Login input kept by ProgramLogin for re-login; g_data_out and g_Txterror only receive
        /// the results of that re-login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Leaves com unset: clients must call Set_Appserver before any other member, and
        /// ProgramLogin before a reconnect can log in again.
        /// </summary>
        public KNmPrAuT() { }

        /// <summary>
        /// On CommunicationException the update is sent exactly once more on a new, logged-in
        /// channel. A failure on that retry is not caught here and reaches the COM caller as a raw
        /// .NET exception. A timeout is reported, not retried, as the server may have applied it.
        /// </summary>
        public object AS_ApplyUpdates(
            string ProviderName,
            object Delta,
            int MaxErrors,
            out int ErrorCount,
            ref object OwnerData) {
            try {
                var ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant.
                return ret ?? DBNull.Value;
            } catch (FaultException ex) {
                // FaultException carries the server's own error text, so only its message is
                // passed on, without the type name.
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                // If the re-login returns 1, InicializaServer throws COMException; it leaves this
                // method directly, because an exception raised inside a catch block is not seen by
                // the sibling catch clauses.
                InicializaServer();
                var ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ret ?? DBNull.Value;
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object
            AS_GetRecords(
                string ProviderName,
                int Count,
                out int RecsOut,
                int Options,
                string CommandText,
                ref object Params,
                ref object OwnerData) {
            // Null CommandText and a DBNull Params are normalised to empty strings before sending.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            // A single value is wrapped so the contract's object[] parameter is always filled:
            // Params = 5 becomes {5}, and DBNull becomes {""}.
            var arrParams = Params is object[] ? (object[]) Params : new[] {Params};
            try {
                var ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams,
                    ref OwnerData);
                // The caller's Params is reset to an empty string, so whatever the service writes
                // back into arrParams is not handed to the COM caller.
                Params = "";
                return ret;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                var ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams,
                    ref OwnerData);
                Params = "";
                return ret;
            } catch (TimeoutException) {
                InicializaServer();
                var ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams,
                    ref OwnerData);
                Params = "";
                return ret;
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data) {
            // The cast runs before the try, so a Data value that is neither DBNull nor an object
            // array raises InvalidCastException directly rather than COMException.
            object[] arrData = !(Data is DBNull) ? (object[]) Data : new object[] {""};
            try {
                return com.AS_DataRequest(ProviderName, arrData);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames() {
            try {
                return com.AS_GetProviderNames();
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_GetProviderNames();
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same reconnect-once handling as AS_ApplyUpdates for CommunicationException; a
        /// timeout is reported with Message.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            try {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row and OwnerData reach the service as received, without the DBNull conversion used by
        /// AS_GetRecords.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            try {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
            try {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's result code. A lost connection or timeout does not throw here: it
        /// returns 0, sets p_data_out to 0 and puts the exception message in p_txtError, so callers
        /// need to check p_txtError as well as the result.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError) {
            try {
                // Saved before the cast so that InicializaServer can replay the same login data
                // later, even if this call fails.
                g_data_in = p_data_in;
                var data_in = (object[]) p_data_in;
                object[] data_out;

                var ret = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return ret;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            } catch (TimeoutException ex) {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            } catch (Exception ex) {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT) {
            // DBNull becomes {""}; any other non-array value fails the cast before the try and
            // escapes as InvalidCastException.
            var arrIn = pDataIN is DBNull ? new object[] {""} : (object[]) pDataIN;
            try {
                object[] arrOut;
                var ret = com.Generic(arrIn, out arrOut);
                pDataOUT = arrOut;
                return ret;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                // Generic reports a dropped channel instead of reconnecting, naming the exception
                // type followed by Message.
                throw new COMException(ex.GetType().FullName + Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's clock value. From here on, failure texts put two spaces between the
        /// type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor() {
            try {
                return com.BuscarFechaServidor();
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pStCodProg is sent unchanged and any failure is reported without reconnecting.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg) {
            try {
                com.ActualizarSalidas(pStCodProg);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array; any other type fails the cast inside the try and
        /// is reported by the general catch, with pDataOUT left unset.
        /// </summary>
        public void BuscarPathProgramaArreglo(
            object pArrPrograma,
            string pStParams,
            string pStTipUsua,
            string pStCodUsua,
            out object pDataOUT) {
            try {
                var arrPrograma = (object[]) pArrPrograma;
                object[] arrOut;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrOut);
                pDataOUT = arrOut;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Passes the service's integer result through unchanged and does not reconnect on any
        /// failure.
        /// </summary>
        public int GenerarRMT(object pDataIN) {
            try {
                var arrIn = (object[]) pDataIN;
                return com.GenerarRMT(arrIn);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Nothing is returned, so success is signalled only by the absence of an exception.
        /// </summary>
        public void AsignaEmpresa(object pDataIN) {
            try {
                var arrIn = (object[]) pDataIN;
                com.AsignaEmpresa(arrIn);
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The retry branch casts pDataIN again, because the variables from the try block are out
        /// of scope there. If the cast fails in the try block, the exception goes to the general
        /// catch and no retry happens. A timeout is reported, not retried, as the statement may
        /// have run.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError) {
            try {
                var arrIn = (object[]) pDataIN;
                object[] arrOut;

                var ret = com.EjecutarSQL(arrIn, out arrOut, out pStError);
                pDataOUT = arrOut;
                return ret;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                var arrIn = (object[]) pDataIN;
                object[] arrOut;

                var ret = com.EjecutarSQL(arrIn, out arrOut, out pStError);
                pDataOUT = arrOut;
                return ret;
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// FunctionName and the argument array are forwarded unchanged; a dropped channel or
        /// timeout is reported, not retried.
        /// </summary>
        public int ExecRemoteFunction(string FunctionName, object pDataIn, out object pDataOut, out string pStError) {
            try {
                var arrIn = (object[]) pDataIn;
                object[] arrOut;

                var ret = com.ExecRemoteFunction(FunctionName, arrIn, out arrOut, out pStError);
                pDataOut = arrOut;
                return ret;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same single-retry pattern as EjecutarSQL, here for a timeout as well: one reconnect and
        /// login, then the call is repeated once.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError) {
            try {
                var arrIn = (object[]) pDataIn;
                object[] arrOut;

                var ret = com.Progreso(arrIn, out arrOut, out pStError);
                pDataOut = arrOut;
                return ret;
            } catch (FaultException ex) {
                throw new COMException(ex.Message);
            } catch (CommunicationException) {
                InicializaServer();
                var arrIn = (object[]) pDataIn;
                object[] arrOut;

                var ret = com.Progreso(arrIn, out arrOut, out pStError);
                pDataOut = arrOut;
                return ret;
            } catch (TimeoutException) {
                InicializaServer();
                var arrIn = (object[]) pDataIn;
                object[] arrOut;

                var ret = com.Progreso(arrIn, out arrOut, out pStError);
                pDataOut = arrOut;
                return ret;
            } catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from g_valueA and g_valueB and replays the stored login. A result
        /// of 1 is raised as COMException with the returned text. A connection failure during this
        /// login makes ProgramLogin return 0 without throwing, so nothing is raised here and the
        /// caller's repeat then runs on the new channel.
        /// </summary>
        private void InicializaServer() {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Each call replaces the channel and aborts the previous one, which ends its server session.
        /// Both values are passed unchanged to ServiceWrapper.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB) {
            // Stored before the channel is built, so a later reconnect uses these values even if
            // the construction below throws.
            g_valueA = valueA;
            g_valueB = valueB;
            // The cast relies on the channel object also implementing IClientChannel; on the first
            // call com is null and the cast yields null.
            var previous = (IClientChannel) com;
            // The new channel is built before the old one is aborted, so if construction throws,
            // com still holds the previous channel.
            com = new ServiceWrapper<IKNmPrAuTWCF>(valueA, valueB).Channel;
            if (previous != null)
                previous.Abort();
        }

        private void OnChannelFaulted(object sender, EventArgs e) {}

        #region IDisposable Members

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead; com keeps
        /// its reference after disposal.
        /// </summary>
        public void Dispose() {
            if (com == null)
                return;
            var channel = (IClientChannel) com;
            if (channel.State == CommunicationState.Faulted)
                channel.Abort();
            else
                channel.Close();
        }

        #endregion
    }
}
