/*
 * Declares the COM-visible contract, under a fixed interface GUID, that COM callers use to pick
 * the server endpoint, log in and make the remaining service calls, with arrays passed as plain
 * object parameters that the implementation casts to object arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpProraBD
{
    [Guid("4BE89464-2698-4432-8994-467EF39E9652")]
    [ComVisible(true)]
    public interface IKBpProra
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
