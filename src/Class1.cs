/*
 * Exposes a WCF maintenance service to COM clients: KGnMntab implements the COM-visible IKGnMntab
 * and IAppServer interfaces and forwards each call to an IMaintenanceService channel held in one
 * field. Callers first call Set_Appserver to open the channel and then ProgramLogin, whose input
 * is kept so the session can be rebuilt later. Variant arguments arrive as object and are cast to
 * object[] or wrapped in one before being sent, and some methods replace a DBNull input with a
 * one-element array holding an empty string. Service faults, communication errors and timeouts are
 * rethrown as COMException, and after some of these errors a method reconnects through
 * InicializaServer.
 */
using System;
using System.ServiceModel.Channels;
using Midas;
using KactusDiscovery;  
using KGnMntabBD.ServiceReference;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KGnMntabBD
{
    /// <summary>
    /// COM interface for the business operations. Its members take and return object so that COM
    /// variants and arrays can pass through, and each member maps to the IMaintenanceService
    /// operation of the same name.
    /// </summary>
    [Guid("A8C52F6B-3C2A-4254-A56B-F534AD96D16B"), ComVisible(true)]
    public interface IKGnMntab 
    { 
        
        void Set_Appserver(string host,string port);
        /// <summary>
        /// The implementation keeps p_data_in so that the same login can be sent again after a
        /// reconnect.
        /// </summary>
        int ProgramLogin(  object p_data_in, out  object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
	    DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int ListarTablas(object pDataIn, out object pDataOut, out string pStError);

    }
    /// <summary>
    /// AutoDual exposes a dual interface for the class members, and the ProgId lets COM clients
    /// create instances by that name. The constructor leaves the channel null, so service calls
    /// fail until Set_Appserver has run, and that failure reaches the caller through the general
    /// catch as a COMException.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KGnMntabBD.KGnMntab")]
    [Guid("CB189C8B-F5B4-4F68-8B85-206E94FA530A")]
    public class KGnMntab : IKGnMntab, IAppServer, IDisposable
    {
        public KGnMntab()
        {
        }

        /// <summary>
        /// Current channel to the service. Set_Appserver replaces it and Dispose closes or aborts
        /// it.
        /// </summary>
        IMaintenanceService com;
        /// <summary>
        /// Text appended to the exception type name when a communication error or timeout is
        /// reported. It tells the user that the inactivity time was exceeded and asks them to log
        /// in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Input of the last ProgramLogin call, which InicializaServer sends again to rebuild the
        /// session.
        /// </summary>
        private object g_data_in = null;
        /// <summary>
        /// Receive the outputs of a replayed login. When that login returns 1, g_Txterror becomes
        /// the message of the COMException.
        /// </summary>
        private object g_data_out = null;
        private string g_Txterror = null;
        /// <summary>
        /// Endpoint from the last Set_Appserver call, used to reopen the channel.
        /// </summary>
        private string g_host = null;
        private string g_port = null;

        /// <summary>
        /// Rebuilds a session after a dropped connection by opening a new channel to the stored
        /// host and port and replaying the stored login. The contract requires a session, so the
        /// new channel starts without the earlier login, and the replay must follow Set_Appserver.
        /// A login result of 1, which includes the unreachable-server case in ProgramLogin, becomes
        /// a COMException that carries the error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
           
            try
            {
                object tmp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a null
                // variant and not an empty reference.
                if (tmp == null) return DBNull.Value;
                else return tmp;
            }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (System.ServiceModel.CommunicationException ce) 
            {
                 // Reconnects, but does not send the delta again: the server may already have
                 // applied it before the failure.
                 InicializaServer();
                 throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException t)
            {
                InicializaServer(); 
                throw new COMException(t.GetType().FullName + Message);
            }      
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }


        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes empty, a DBNull
        /// Params becomes an empty string, and any Params that is not an object[] is wrapped in a
        /// one-element array. For example, Params = DBNull gives prms = { "" }, while Params = { 5,
        /// "A" } is sent unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] prms;
            if (Params is object[])
            {
                prms = (object[])Params;
            }
            else
            {
                prms = new object[1];
                prms[0] = Params;
            }
            try
            {
                object tmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                // On success the caller's Params comes back as an empty string, and whatever the
                // service wrote into prms is not returned.
                Params = "";
                return tmp;
            }
            catch (System.ServiceModel.FaultException fe) { throw new System.Runtime.InteropServices.COMException(fe.Message); }
            catch (System.ServiceModel.CommunicationException ) 
            { 
                // Reconnects and repeats the read once, for both communication errors and
                // timeouts. This second call sits outside the try, so its exceptions reach the
                // caller without conversion to COMException.
                InicializaServer(); 
                object tmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                Params = "";
                return tmp;
            }
            catch (TimeoutException) 
            { 
                InicializaServer();
                object tmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                Params = "";
                return tmp;
            }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        /// <summary>
        /// Data must be DBNull or an object[], and DBNull is sent as { "" }. The cast runs before
        /// the try, so a Data of another type surfaces as InvalidCastException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] temp;
            if (!(Data is DBNull)) { temp = (object[])Data; }
            else
            {
                temp = new object[1];
                temp[0] = "";
            }
            try
            {
                // After a communication error the method reconnects and retries once. A timeout
                // only reports the inactivity message, without reconnecting.
                return com.AS_DataRequest(ProviderName, temp);
            }
            catch (System.ServiceModel.FaultException fe) { throw new System.Runtime.InteropServices.COMException(fe.Message); }
            catch (System.ServiceModel.CommunicationException ) { InicializaServer(); return com.AS_DataRequest(ProviderName, temp); }
            catch (TimeoutException t) { throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // Uses the same recovery as AS_DataRequest: a retry after reconnecting follows
                // communication errors only.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException fe) { throw new System.Runtime.InteropServices.COMException(fe.Message); }
            catch (System.ServiceModel.CommunicationException ) { InicializaServer(); return com.AS_GetProviderNames(); }
            catch (TimeoutException t) { throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }


        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference so that the value set by the service comes back
                // to the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fe) { throw new System.Runtime.InteropServices.COMException(fe.Message); }
            catch (System.ServiceModel.CommunicationException ) { InicializaServer(); return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (TimeoutException t) { throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is sent exactly as received, with no array wrapping, unlike Data in
                // AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fe) { throw new System.Runtime.InteropServices.COMException(fe.Message); }
            catch (System.ServiceModel.CommunicationException ) { InicializaServer(); return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (TimeoutException t) { throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // This method neither reconnects nor retries. A communication error is reported
                // with its own message and not with the inactivity text.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fe) { throw new System.Runtime.InteropServices.COMException(fe.Message); }
            catch (System.ServiceModel.CommunicationException ce) { throw new System.Runtime.InteropServices.COMException(ce.Message);}
            catch (TimeoutException t) { throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

    
        #endregion

        #region IKGnMntab Members


        /// <summary>
        /// The input is stored before anything else so that InicializaServer can replay it later.
        /// It must be an object[], and any other type ends up as a COMException.
        /// </summary>
        public int ProgramLogin( object p_data_in, out object p_data_out, out string p_txtError)
        {
            try 
            {
                g_data_in = p_data_in;
                object[] dataIN = (object[])p_data_in;
                object[] pDataOUT;
                // Communication errors and timeouts do not throw here. They give result 1,
                // p_data_out = 0 and the exception message as error text, which InicializaServer
                // then raises as a COMException.
                int result = com.ProgramLogin(dataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return result;
            }
            catch (System.ServiceModel.FaultException fe) { throw new System.Runtime.InteropServices.COMException(fe.Message); }
            catch (System.ServiceModel.CommunicationException ce) { p_data_out = 0; p_txtError = ce.Message; return 1; }
            catch (TimeoutException t) { p_data_out = 0; p_txtError = t.Message; return 1; }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.Message); }
        }

        /// <summary>
        /// A DBNull input is sent as { "" }, and any other value must be an object[]; this cast
        /// sits before the try. No error path reconnects, so after a dropped connection the caller
        /// only gets the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIN;
            if (pDataIN is DBNull)
            {
                dataIN = new object[1];
                dataIN[0] = "";
            }
            else
            {
                dataIN = (object[])pDataIN;
            }
            try 
            {
                object[] dataOUT;
                int result = com.Generic(dataIN, out dataOUT);
                pDataOUT = dataOUT;
                return result;
            }
            catch (System.ServiceModel.FaultException fe) { throw new System.Runtime.InteropServices.COMException(fe.Message); }
            catch (System.ServiceModel.CommunicationException ce) { throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + Message); }
            catch (TimeoutException t) { throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + Message); }
            catch (Exception e) { throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message); }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's date and time. Errors are not retried, and the exception
                // type name and message are joined by two spaces.
                return com.BuscarFechaServidor();

            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Sends the program code and returns nothing, so failures reach the caller only as
                // COMException.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]. The strings are passed as they are, and the
                // service's output array goes back to the caller as a variant.
                object[] dataIN = (object[])pArrPrograma;
                object[] dataOUT;
                com.BuscarPathProgramaArreglo(dataIN, pStParams, pStTipUsua, pStCodUsua, out dataOUT);
                pDataOUT = dataOUT;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {

                // The cast runs inside the try, so a wrong input type becomes a COMException whose
                // text starts with System.InvalidCastException followed by two spaces.
                object[] dataIN = (object[])pDataIN;
                return com.GenerarRMT(dataIN);

            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Wraps the input the same way as GenerarRMT and returns no result.
                object[] dataIN = (object[])pDataIN;
                com.AsignaEmpresa(dataIN);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's result and error text. After a communication error or timeout the
        /// session is rebuilt, but the caller still receives a COMException and has to call again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataIN = (object[])pDataIN;
                object[] dataOUT;
                int result = com.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return result;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                // Logs in again, but does not send the statement again: it may already have run on
                // the server before the failure.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int ListarTablas(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                // Handles input and output the same way as EjecutarSQL, except that no error
                // triggers a reconnect.
                object[] dataIN = (object[])pDataIn;
                object[] dataOUT;
                int result = com.ListarTablas(dataIN, out dataOUT, out pStError);
                pDataOut = dataOUT;
                return result;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException t)
            {
                throw new System.Runtime.InteropServices.COMException(t.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Must be called before any service call. It stores the endpoint for InicializaServer and
        /// replaces the channel. The new channel has no login, so ProgramLogin has to follow.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // Aborts the previous channel, which may be faulted, and clears nothing else; the
            // stored login data is kept so InicializaServer can log in again.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IMaintenanceService>(host, port).Channel;  
        }

        private void OnChannelFaulted(object sender, EventArgs e  )
        { 
        
            
        
         }



        #region IDisposable Members

        /// <summary>
        /// Calling Close on a faulted channel throws, so a faulted channel is aborted instead. When
        /// Set_Appserver was never called, com is null and Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        #endregion
   
    }
}
