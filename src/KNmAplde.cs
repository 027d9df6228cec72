/*
 * Forwards each COM call to a WCF service channel held in com and turns failures into
 * COMException. Set_Appserver must run first, because it records the host and port and creates the
 * channel. ProgramLogin remembers its input so InicializaServer can rebuild the channel and log in
 * again. The AS_ methods other than AS_Execute, and EjecutarSQL, do that after a
 * CommunicationException and repeat the request once; the rest raise an error, or in
 * ProgramLogin's case return 0. Values arriving from COM as object are cast or wrapped to object[]
 * before crossing the channel, and Dispose closes or aborts the channel according to its state.
 */
using System;
using System.ServiceModel;

using KactusDiscovery;
using KNmApldeBD.ServiceReference;
using System.Runtime.InteropServices;

namespace KNmApldeBD
{    //implementa la interfaz del componente

    /// <summary>
    /// AutoDual has COM generate a dual class interface from the public members, so clients binding
    /// through the ProgId reach the IAppServer methods as well as those of IKNmAplde.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5C5AC9EC-CDD9-487E-92FD-2AF4AC9F9771")]
    [ProgId("KNmApldeBD.KNmAplde")]
    public class KNmAplde :  IKNmAplde, Midas.IAppServer, IDisposable
    {
        //el objeto del servidor
        private IKNmApldeWCF com;

        //las variables del login para reconectar
        object g_data_in;
        /// <summary>
        /// Out targets for the login that InicializaServer repeats; g_Txterror becomes the
        /// COMException text when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;

        //las variables del servidor
        string g_servidor;
        /// <summary>
        /// Kept by Set_Appserver so that InicializaServer can rebuild the channel to the same host
        /// and port after a communication failure.
        /// </summary>
        string g_puerto;

        //mensaje de reconexion
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        #region Appserver

        //metodo para aplicar los cambios
        public object AS_ApplyUpdates
            (string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            object ldato;

            try
            {


                // Every forwarded call goes through com, which stays null until Set_Appserver
                // runs; a call before that fails with NullReferenceException and comes back as a
                // COMException from the last catch.
                ldato = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM interop passes as a null
                // variant rather than an empty one.
                if (ldato == null)
                    return DBNull.Value;
                else
                    return ldato;

            }
            catch (FaultException ex)
            {

                // FaultException derives from CommunicationException, so its clause has to come
                // first; it passes the server's fault text on without the type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again with the last ProgramLogin input, then
                // repeats the call once; an exception from the re-login or the second attempt
                // leaves this method unconverted, because sibling catch clauses do not cover code
                // inside a catch.
                InicializaServer();

                ldato = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (ldato == null)
                    return DBNull.Value;
                else
                    return ldato;
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta already, so it is not sent again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {

                // Any other failure becomes a COMException whose text is the exception's full type
                // name followed straight by its message, for example System.InvalidCastException
                // joined to the cast error text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        //metodo para obtener los registros
        public object AS_GetRecords
            (string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] xParams;
            object ldato;

            if (CommandText == null)
                CommandText = "";

            // A DBNull Params is first turned into an empty string, so it reaches the next test as
            // a string and is wrapped below.
            if (Params is System.DBNull) Params = "";

           
            // The contract takes object[] by reference, so non-arrays are wrapped: new object[]{1,
            // "x"} is sent as it is, while 5 becomes {5}, DBNull or "" becomes {""} and null
            // becomes {null}.
            if (!(Params is System.DBNull) && (Params is object[]))
                xParams = (object[])Params;
            else
            {
                xParams = new object[1];
                xParams[0] = Params;
            }

            try
            {


                ldato= com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref xParams, ref OwnerData);
                // After each call the caller's Params is overwritten with an empty string, so the
                // values the service returns in xParams are not passed back.
                Params = "";
                return ldato;

            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();



                ldato = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref xParams, ref OwnerData);
                Params = "";
                return ldato;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here is handled like a communication
                // failure: reconnect and repeat the read once.
                InicializaServer();



                ldato= com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref xParams, ref OwnerData);
                Params = "";
                return ldato;


            }
            catch (Exception ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);

            }
        }

        //metodo para obtener mddatarequest
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] xData;

            // Anything but DBNull is cast to object[]; null passes as null, and a non-array value
            // throws InvalidCastException before the try block, so it reaches the COM caller
            // without the conversion to COMException.
            if (!(Data is DBNull))
                xData = (object[])Data;
            else
            {
                // DBNull is sent as a one-element array holding an empty string, matching what
                // AS_GetRecords builds for an empty Params.
                xData = new object[1];
                xData[0] = "";

            }

            try
            {

                return com.AS_DataRequest(ProviderName, xData);

            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();


                return com.AS_DataRequest(ProviderName, xData);
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported with the inactivity Message in place of the exception's
                // text, and the request is not repeated.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        //metodo para obtener los nombres del proveedor
        public object AS_GetProviderNames()
        {

            try
            {
                // The result is returned as the service sent it; unlike AS_ApplyUpdates, a null is
                // not turned into DBNull.
                return com.AS_GetProviderNames();

            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        //metodo para obtener parametros
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {


                // OwnerData goes by reference, so any value the service sends back in it reaches
                // the COM caller.
                return com.AS_GetParams(ProviderName,ref OwnerData);

            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        //metodo para obtener la fila
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {


                return com.AS_RowRequest(ProviderName, Row, RequestType,ref OwnerData);

            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {

                InicializaServer();


                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        //metodo para realizar una ejecucion
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {

                 // Params and OwnerData are passed straight through by reference; unlike
                 // AS_GetRecords, Params is not wrapped into an array or cleared afterwards.
                 com.AS_Execute(ProviderName, CommandText,ref Params,ref OwnerData);
                

            }
            catch (FaultException ex)

            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication failure here is not followed by a reconnect or a second attempt;
                // the caller gets the exception's own message.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        #endregion

        #region Generic

        //metodo para logear los programas de kactus
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] xpDataOUT;

            try
            {

                // The input is stored before the call, so InicializaServer reuses it for later
                // re-logins even if this login fails.
                g_data_in = p_data_in;

                // A non-array input makes the cast throw InvalidCastException, which the last
                // clause turns into a COMException; null is passed as null.
                int resultado = com.ProgramLogin((object[])p_data_in, out xpDataOUT, out p_txtError);

                p_data_out = xpDataOUT;

                return resultado;
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication failure or timeout is reported through the outputs instead of an
                // exception: the method returns 0, p_data_out holds a boxed 0 and p_txtError the
                // exception text. Since InicializaServer only throws on 1, a re-login that fails
                // this way returns normally and the caller repeats its request on the new channel.
                p_data_out = 0;

                p_txtError = ex.Message;

                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;

                p_txtError = ex.Message;

                return 0;
            }
            catch (Exception ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        //metodo generico
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] xpDataIN;

            // DBNull becomes a one-element array holding an empty string; any other value is cast
            // to object[] before the try block, so a non-array throws InvalidCastException
            // straight to the caller.
            if (pDataIN is System.DBNull)
            {
                xpDataIN = new object[1];

                xpDataIN[0] = "";
            }
            else
            {

                xpDataIN = (object[])pDataIN;
            }

            try
            {

                object[] xpDataOUT;

                int resultado = com.Generic(xpDataIN, out xpDataOUT);

                pDataOUT = xpDataOUT;

                return resultado;
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication failure here is not retried; it is reported with the inactivity
                // Message, like a timeout.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }


        //metodo para obtener la fecha actual del servidor
        public DateTime BuscarFechaServidor()
        {
            try
            {


                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From here on, the type-prefixed messages put two spaces between the exception
                // type name and the text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //metodo que me aztualiza la salida de un programa
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {

                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //metodo para buscar el path de un programa
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {


                object[] xpDataOUT;

                // The cast is inside the try block here, so a non-array pArrPrograma becomes a
                // COMException through the last clause; null is passed as null.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out xpDataOUT);


                pDataOUT = xpDataOUT;

            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //metodo para generar un documento soporte
        public int GenerarRMT(object pDataIN)
        {
            try
            {

                // The service's integer result is returned unchanged; a non-array pDataIN fails
                // the cast and is converted by the last clause.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //metodo para asignarle la empresa al componenete
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {

                com.AsignaEmpresa((object[])pDataIN);
                
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        //metodo para realizar un query
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] xpDataOUT;

            try
            {
                // The cast and both out values follow the same path as ProgramLogin, but a
                // communication failure here triggers a reconnect instead of a 0 result.
                int resultado = com.EjecutarSQL((object[])pDataIN, out xpDataOUT, out pStError);

                pDataOUT = xpDataOUT;

                return resultado;
            }
            catch (FaultException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // After the channel is rebuilt and the login repeated, the statement is sent once
                // more with the same input, and pStError comes from that second call.
                InicializaServer();

                int resultado = com.EjecutarSQL((object[])pDataIN, out xpDataOUT, out pStError);

                pDataOUT = xpDataOUT;

                return resultado;
            }
            catch (TimeoutException ex)
            {
                // The server may have run the statement already, so it is not run again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion


        #region Helper

        /// <summary>
        /// Called only from catch blocks: it rebuilds the channel from the stored host and port and
        /// repeats the login with the stored input. Only a login result of 1 counts as failure and
        /// is raised with the service's error text; any other result, including 0 from a failed
        /// connection, lets the caller go on.
        /// </summary>
        private void InicializaServer()
        {

            // The channel must be rebuilt before logging in, since ProgramLogin sends through com.
            Set_Appserver(g_servidor, g_puerto);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {

                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the host and port for InicializaServer and puts a new channel in com; it must run
        /// before any forwarded call, since com starts out null.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {

            g_servidor = pStServidor;
            g_puerto = pStPuerto;

            // The channel being replaced is released first.
            if (com != null)
                ((IClientChannel)com).Abort();

            // The wrapper is built from the host and port strings; its Channel is cast to
            // IClientChannel here and in Dispose, so it has to implement that interface.
            ServiceWrapper<IKNmApldeWCF> serviceWrapper = new ServiceWrapper<IKNmApldeWCF>(pStServidor, pStPuerto);

            com = serviceWrapper.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        //destructor del servidor
        public void Dispose()
        {

            // A faulted channel can only be aborted, since Close on it throws; in any other state
            // a graceful Close is tried first.
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;

                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    try
                    {
                        channel.Close();
                    }
                    catch (Exception)
                    {
                        // A failed Close leaves the channel open, so it is aborted before the error goes on.
                        channel.Abort();
                        throw;
                    }
                }
            }
        }

        #endregion

    }
}
