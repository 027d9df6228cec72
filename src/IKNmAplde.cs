/*
 * Declares the COM contract for reaching the remote service: Set_Appserver chooses the host and
 * port, ProgramLogin logs in, and the other members carry untyped data arrays to the server and
 * return status codes or results.
 */
using System;
using System.Runtime.InteropServices;


namespace KNmApldeBD
{
    [ComVisible(true)]
     [Guid("D53F23F9-A487-4695-8906-496AAB3E9DD5")]
    public interface IKNmAplde
    {
        void Set_Appserver(string pStServidor, string pStPuerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
