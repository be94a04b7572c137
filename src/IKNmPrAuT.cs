/*
 * Declares the COM-visible contract that KNmPrAuT implements: connection setup through
 * Set_Appserver, a login, and remote operations that exchange variant arrays, with results and
 * error text returned through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPrAuTBD {
    /// <summary>
    /// The fixed Guid is the identity COM clients bind to, so changing it or reordering members
    /// breaks clients built against this layout.
    /// </summary>
    [ComVisible(true), Guid("CAD8840D-F10B-4923-86DB-500C34FC946D")]
    public interface IKNmPrAuT {
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(
            object pArrPrograma,
            string pStParams,
            string pStTipUsua,
            string pStCodUsua,
            out object pDataOUT);

        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int ExecRemoteFunction(string FunctionName, object pDataIn, out object pDataOut, out string pStError);

        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
