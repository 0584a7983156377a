/*
 * Declares the COM-visible interface, under a fixed GUID, for the login, generic, query and
 * processing calls; array arguments travel as object variants, and KNmRatif casts them to object
 * arrays before forwarding.
 */
namespace KNmRatifBD
{
    using System;

    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("817C4DF0-1848-4331-AD24-5EC2DCB603CC")]
    public interface IKNmRatif
    {
        void Set_Appserver(string host, string port);

        /// <summary>
        /// A return of 1 is what KNmRatif's reconnect logic treats as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int Procesar(object pDataIn, out object pDataOut, out string pStError);
    }
}
