/*
 * Exposes a session-based WCF service to COM clients: KFdRpcur forwards each call of IKFdRpcur and
 * Midas.IAppServer to the IKFdRpcurWCF channel in com, turning COM variants into object arrays on
 * the way in and WCF failures into COMExceptions on the way out. Set_Appserver must run first to
 * build the channel, and ProgramLogin should follow, since it stores the login input that
 * InicializaServer replays. After a communication error, several methods call InicializaServer,
 * which builds a new channel to the stored server and port, logs in again and then repeats the
 * call once. All methods share that one channel, and Dispose releases it.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KFdRpcurBD.ServiceReference;
using KactusDiscovery;

namespace KFdRpcurBD
{
    // This interface exposes the members we want to make visible to COM clients.
    [ComVisible(true)]
    [Guid("2B859469-7682-4EF3-9E9F-201D38AD8461")]
    public interface IKFdRpcur
    {
        /// <summary>
        /// Array arguments are typed object here so COM clients can pass them as variants; the
        /// class casts them to object[] before calling the service.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int  GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// The class uses AutoDual so that COM clients can late-bind to it by the ProgId below, and it
    /// also implements Midas.IAppServer for dataset clients. The AS_ methods that reconnect differ:
    /// AS_GetRecords retries on both communication errors and timeouts; AS_ApplyUpdates and
    /// EjecutarSQL retry on communication errors, and on a timeout reconnect without resending,
    /// as the server may already have applied the call; AS_DataRequest, AS_GetProviderNames,
    /// AS_GetParams and AS_RowRequest retry only on communication errors.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("731E6D9D-3316-4768-B1E9-2574DE0A9819")]
    [ProgId("KFdRpcurBD.KFdRpcur")]
    // This Class Provide Real Action
    // Implement Midas Interface
    // Implement the exposed members defined on IKFdRpcur

    public class KFdRpcur : Midas.IAppServer, IKFdRpcur, System.IDisposable

    {
        /// <summary>
        /// Built by Set_Appserver and replaced on every reconnect; before the first Set_Appserver
        /// it is null, and a forwarding method then fails with a NullReferenceException that comes
        /// back to the caller as a COMException.
        /// </summary>
        private IKFdRpcurWCF com;
        /// <summary>
        /// Set only by ProgramLogin and replayed by InicializaServer, so a reconnect logs in with
        /// the input of the most recent login; before any login it is null.
        /// </summary>
        private System.Object g_data_in;
        /// <summary>
        /// Overwritten by every login, including the ones InicializaServer makes; g_Txterror is
        /// read only to build the exception when a reconnect login returns 1.
        /// </summary>
        private System.Object g_data_out;
        private string g_Txterror;
        private string g_server;
        private string g_port;
        public KFdRpcur() {}
        /// <summary>
        /// Appended to the exception type name when a call fails by timeout or communication error,
        /// for example "System.TimeoutException" followed by this text; the AS_ methods join the
        /// two with no separator.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Because the contract requires sessions, a new channel opens a new session, so the login
        /// is sent again over it before any call is repeated.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver has to come first so that the login goes over the fresh channel and
            // not the broken one.
            Set_Appserver(g_server, g_port);
            int xreturn = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // Only the value 1 is treated as failure here; any other login result lets the caller
            // go ahead with its retry. ProgramLogin returns 1 on a communication or timeout error,
            // so an unreachable server during a reconnect ends up as a COMException carrying the
            // WCF message.
            if (xreturn == 1)
            {
                throw (new COMException(g_Txterror));
            }
        }
        public void Set_Appserver(string valueA, string valueB)
        {
            // Kept so that InicializaServer can rebuild a channel to the same endpoint without the
            // caller supplying it again.
            g_server =valueA;
            g_port =valueB;
            // The previous channel is aborted before it is replaced, so a reconnect does not leak
            // it. Dispose only ever acts on the current channel.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKFdRpcurWCF>(valueA, valueB).Channel;
        }


        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region "Implemente Midas.IAppServer"
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch clause must stay
            // first here and in every other method; otherwise faults reported by the server would
            // trigger a reconnect and a second send.
            try
            {
                object xAS_ApplyUpdate = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value because COM interop marshals DBNull as
                // a Null variant, while null would reach the client as Empty.
                if (xAS_ApplyUpdate == null)
                    return System.DBNull.Value;
                return xAS_ApplyUpdate;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                // Only one retry is made; if InicializaServer or the second call throws, the
                // exception leaves the method as thrown, because the sibling catch clauses do not
                // cover code inside a catch block.
                InicializaServer();
                object xAS_ApplyUpdateE = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (xAS_ApplyUpdateE == null)
                    return System.DBNull.Value;
                return xAS_ApplyUpdateE;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                // The channel is rebuilt so the client's next call finds a working session, but
                // this call is still reported as failed.
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            
            // The service receives an empty string rather than null for a missing command text.
            if (CommandText == null)
                CommandText = "";
            // A DBNull Params ends up as the one-element array [""] after the wrapping below;
            // Params 5 becomes [5], a null Params becomes [null], and an object[] is passed
            // through unchanged.
            if (Params is System.DBNull)
                Params = "";

            object[] p;
            if (Params is object[])
                p =  (object[])Params;
            else{
                 p = new object[1];
                 p[0] = Params;
            }

            object xRecords;
            try
            {
                xRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // Params is reset to an empty string for the COM caller, so any values the service
                // wrote back through the ref array p are not returned.
                Params = "";
                return xRecords;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object xRecordsC = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return xRecordsC;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object xRecordsT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return xRecordsT;
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p;
            // Data must be DBNull or an object[]; the cast sits before the try, so any other type
            // throws InvalidCastException without being turned into a COMException. A null Data
            // passes the check and is sent as a null array.
            if ((!(Data is System.DBNull)))
                p = (object[])Data;
            else
            {
                p = new object[1];
                p[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (TimeoutException e)
            {
                // A timeout here does not rebuild the channel, so the next call uses the same one
                // again.
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }

        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one never reconnects; a communication error is
        /// reported with the WCF message unchanged and no type name.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }
        #endregion

        public int ProgramLogin(System.Object p_data_in, out System.Object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a login that fails becomes the
                // input that a later reconnect replays.
                g_data_in = p_data_in;
                // The cast is inside the try, so a non-array input is caught by the general clause
                // and reported as a COMException with only its message.
                object[] xdata_in = (object[])p_data_in;
                object[] pdata;
                // The server's return value is passed through as is; callers and InicializaServer
                // rely on 1 meaning failure.
                int i = com.ProgramLogin(xdata_in, out pdata, out p_txtError);
                p_data_out = pdata;
                return i;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                // Communication and timeout failures are reported through the return value and
                // p_txtError rather than thrown. They return 1, which InicializaServer reads as a
                // failed login.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw (new COMException(e.Message));
            }
        }

        public int Generic(System.Object pDataIN, out System.Object pDataOUT)
        {
            object[] xDataIN;            
            // A DBNull input is sent as [""]; any other non-array input throws
            // InvalidCastException here, before the try, so it is not wrapped.
            if (pDataIN is System.DBNull)
            {
                xDataIN = new object[1];
                xDataIN[0] = "";
            }
            else
             xDataIN = (object[])pDataIN;
            
            try
            {
                object[] pDataOut;                
                int i = com.Generic(xDataIN, out pDataOut);
                pDataOUT = pDataOut;
                return i;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                // Generic never reconnects; communication errors and timeouts both produce the
                // same COMException text.
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }
        public System.DateTime BuscarFechaServidor() 
        {
            try
            {
                return com.BuscarFechaServidor();
                
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                // These non-AS_ methods put two spaces between the exception type name and the
                // text.
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {

            try
            {
                // No reconnect is attempted; a broken channel stays in place until a method with a
                // retry path or Set_Appserver replaces it.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }

        }

        public void BuscarPathProgramaArreglo(System.Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out System.Object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array pArrPrograma becomes a COMException
                // whose text starts with System.InvalidCastException.
                object[] xArrPrograma = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(xArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }
        

        public int GenerarRMT(System.Object pDataIN)
        {

            try
            {
                object[] xDataIN = (object[])pDataIN;
                // The integer from the service is returned unchanged; no value is treated as an
                // error here.
                return com.GenerarRMT(xDataIN);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public void AsignaEmpresa(System.Object pDataIN)
        {
            try
            {
                // Same cast rule as the method above: a non-array input is reported as a
                // COMException that names InvalidCastException.
                object[] xDataIN = (object[])pDataIN;
                com.AsignaEmpresa(xDataIN);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public int EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT, out string pStError)
        {
            try
            {
                object[] xDataIN = (object[])pDataIN;
                object[] pDataOut;
                // pStError and pDataOUT come straight from the service; a nonzero result is not
                // turned into an exception.
                int i = com.EjecutarSQL(xDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return i;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                // The retry branch repeats the cast and the call inside the catch, because the
                // variables in the try block are out of scope here.
                InicializaServer();
                object[] xDataIN = (object[])pDataIN;
                object[] pDataOut;
                int ie = com.EjecutarSQL(xDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return ie;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                throw (new COMException(e.GetType().FullName + "  " + Message));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        public void Dispose()
        {

            if (com != null)
            {
                // A faulted WCF channel throws if Close is called on it, so it can only be
                // aborted; any other state gets an orderly Close.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }

            }
       }

    }
}
