/*
 * Declares the COM-visible operations, under a fixed interface GUID, that KNmCaban implements by
 * forwarding each call to a WCF service channel.
 */
using System.Runtime.InteropServices;

namespace KNmCabanBD
{
    [ComVisible(true)]
    [GuidAttribute("8995040A-73BD-4032-9534-2623A94CA1A3")]
    public interface IKNmCaban
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Array arguments are typed as object so COM clients can pass Variant arrays; the
        /// implementation casts them to object[].
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
