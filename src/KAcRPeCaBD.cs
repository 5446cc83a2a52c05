/*
 * Exposes a COM object that forwards each call from a COM client to a session-based WCF service,
 * converting between COM variants and the object arrays the service contract expects. A client
 * first calls Set_Appserver to build the channel and then ProgramLogin. The host, port and login
 * input are kept so InicializaServer can abort the channel, build a new one and log in again. Each
 * forwarding method turns WCF faults, communication errors, timeouts and other exceptions into
 * COMException. Several of them also reconnect and repeat the call once after a communication
 * error. Dispose ends the object's use of the channel by closing or aborting it.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KAcRPeCaBD.ServiceReference;

namespace KAcRPeCaBD
{
    /// <summary>
    /// COM-visible contract with a fixed GUID. It lists the session and business calls but not the
    /// AS_ provider methods.
    /// </summary>
    [Guid("D2032F62-06AA-443F-8868-BBC078CF37F8"), ComVisible(true)]
    public interface IKAcRPeCa
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// InicializaServer treats a result of 1 from this call as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }

    /// <summary>
    /// AutoDual gives COM a dual class interface covering every public member, so the AS_ methods
    /// can be called under this ProgId even though IKAcRPeCa leaves them out.
    /// </summary>
    [Guid("7AC18905-B89D-4C9D-99FF-E288F18719B9")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KAcRPeCaBD.KAcRPeCa")]
    [ComVisible(true)]
    public class KAcRPeCa : IKAcRPeCa, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the WCF service. It is null until Set_Appserver runs, and every forwarding
        /// method dereferences it.
        /// </summary>
        IKAcRPeCaWCF com;
        /// <summary>
        /// Fixed inactivity text appended to the exception type name when a communication error or
        /// timeout is reported without a retry.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Reconnection state: host and port come from Set_Appserver and g_data_in from
        /// ProgramLogin. g_data_out and g_Txterror only receive the outputs of a repeated login.
        /// </summary>
        private object g_data_in = null; private object g_data_out; private string g_Txterror; private string g_host; private string g_port;
        /// <summary>
        /// No channel is created here; Set_Appserver has to be called before any forwarding method.
        /// </summary>
        public KAcRPeCa() { }

        /// <summary>
        /// Metodo contra el tiempo de inactividad
        /// </summary>
        private void InicializaServer()
        {
            //Volver a asignar los datos del Appserver                   
            Set_Appserver(g_host, g_port);
            //Volver a hacer el login con los datos de entrada
            int State = ProgramLogin(this.g_data_in, out g_data_out, out g_Txterror);
            // ProgramLogin returns 0 instead of throwing on communication errors and timeouts, so
            // only a server result of 1 stops the reconnect here. The server's error text becomes
            // the COMException message.
            if (State == 1) throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is rebuilt, so InicializaServer reconnects to the same
            // endpoint.
            g_host = valueA; g_port = valueB;
            // The channel being replaced, often faulted, is aborted so that it is released.
            if (com != null) ((IClientChannel)com).Abort();
            // The new channel replaces the old one for all later calls. After a reconnect, the
            // session starts empty until ProgramLogin runs again.
            com = new ServiceWrapper<IKAcRPeCaWCF>(valueA, valueB).Channel;
        }

        //Metodo no implementado actualmente
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        //Métodos de Client                    
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result = null;
            try
            {                
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);               
                // A null result becomes DBNull.Value, which COM interop marshals as a null variant
                // instead of an empty one.
                return result == null ? System.DBNull.Value : result;
            }
            catch (FaultException Ex)
            {
                // FaultException derives from CommunicationException, so its catch has to come
                // first. Server faults pass on with their own message and never trigger a
                // reconnect.
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // After a communication error the channel and session are rebuilt and the same
                // delta is sent once more. This second call sits outside the try, so a failure
                // there reaches the caller as the raw WCF exception.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? System.DBNull.Value : result;
            }
            catch (TimeoutException Ex)
            {
                // The server may already have applied the delta, so it is not sent again. The
                // session is rebuilt for the next call and the timeout is reported to COM.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {                
                // Any other exception is reported as its type name joined directly to its message,
                // with no separator, e.g. "System.InvalidCastException" followed by the text.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Read call. Unlike most of the other methods, it also retries after a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {            
            // Null command text and a DBNull parameter are turned into empty strings before the
            // service call.
            if (CommandText == null) { CommandText = ""; }
            if (Params is DBNull) { Params = ""; }

            object[] parametros;
            // The contract takes an object array, so a single value is wrapped. Example: a DBNull
            // Params becomes "" above and then the array { "" }. An incoming array is passed on
            // unchanged.
            if (Params is object[])
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new Object[1];
                parametros[0] = Params;
            }
                        
            object result = null;
            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // The ref argument seen by the COM caller is reset to an empty string, so
                // parameters the service returns in parametros are not handed back.
                Params = "";
                return result;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);                
                Params = "";
                return result;
            }
            catch (TimeoutException Ex)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here reconnects and repeats
                // the read once, the same as a communication error.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);                
                Params = "";
                return result;
            }
            catch (Exception Ex)
            {                
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName+Ex.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {            
            Object[] parametros;
            // A DBNull request becomes the one-element array { "" }. Any other value is cast to
            // object[] before the try, so a non-array value raises InvalidCastException, which
            // reaches the caller without being turned into COMException.
            if (!(Data is DBNull))
            {
                parametros = (object[])Data;
            }
            else
            {
                parametros = new Object[1];
                parametros[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Reconnect, then repeat the request once. A second failure is not converted.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (TimeoutException Ex)
            {
                // A timeout here is reported with the idle-timeout text and is not retried, unlike
                // AS_GetRecords.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {                
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Like AS_GetParams and AS_RowRequest, this call is repeated after a reconnect on a
        /// communication error, while a timeout is reported without a retry.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {                
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {                
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }
        
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {                
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Of the AS_ methods, only this one never reconnects.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // A communication error is not followed by a reconnect here. The command is not
                // repeated, and the caller gets only the exception message.
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {                
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }


        public int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            try
            {
                //Objeto con la data inicial para logear 
                this.g_data_in = p_data_in;

                object[] pTmpData_out;
                // The input is saved above before this call so InicializaServer can replay the
                // same login. The cast requires the COM caller to pass an array.
                int result = com.ProgramLogin((object[])p_data_in, out pTmpData_out, out p_txtError);
                p_data_out = pTmpData_out;
                return result;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Connection errors and timeouts do not throw here. The out values become 0 and
                // the exception text, and 0 is returned, so the caller has to inspect p_txtError.
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 0;
            }
            catch (TimeoutException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 0;
            }
            catch (Exception Ex)
            {
                // Unlike most methods in this class, unexpected exceptions here carry only the
                // message, without the type name.
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
        }
       
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] valoresIN;
            // As in AS_DataRequest, a DBNull input becomes { "" }. Any other value must be an
            // object array.
            if (pDataIN is DBNull)
            {
                valoresIN = new Object[1];
                valoresIN[0] = "";
            }
            else
            {
                valoresIN = (object[])pDataIN;
            }
            try
            {
                object[] pTmpData_out;
                int result = com.Generic(valoresIN, out pTmpData_out);
                pDataOUT = pTmpData_out;
                return result;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Generic never reconnects. Communication errors and timeouts both surface with
                // the inactivity text.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date. No error leads to a reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // From this method on, the messages put two spaces between the type name and the
                // text.
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// One-way style call with no result. Every failure becomes COMException without a retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pTmpData_out;
                // The array the service returns is handed to COM as a plain object variant.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pTmpData_out);
                pDataOUT = pTmpData_out;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// The COM input must be an object array. The service's integer result is returned as is.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// The input is cast to an object array. Errors are reported with the inactivity text and
        /// are not retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// Runs a statement through the service. pStError carries the server's error text on the
        /// normal path.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError)
        {
            try
            {
                object[] pTmpData_out;
                int result = com.EjecutarSQL((object[])pDataIN, out pTmpData_out, out pStError);
                pDataOUT = pTmpData_out;
                return result;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // A communication error rebuilds the session and sends the statement once more. As
                // with the other retries, a failure of this second call is not converted to
                // COMException.
                InicializaServer();
                object[] pTmpData_out;
                int result = com.EjecutarSQL((object[])pDataIN, out pTmpData_out, out pStError);
                pDataOUT = pTmpData_out;
                return result;
            }
            catch (TimeoutException Ex)
            {
                // The server may already have run the statement, so it is not sent again. The
                // session is rebuilt for the next call and the timeout is reported to COM.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Message);
            }
            catch (Exception Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }
        
        /// <summary>
        /// Releases the channel. The object is not usable afterwards unless Set_Appserver runs
        /// again.
        /// </summary>
        public void Dispose()
        {
            // Nothing to release if Set_Appserver never ran.
            if (null != com)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws. A
                // healthy channel is closed normally.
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
