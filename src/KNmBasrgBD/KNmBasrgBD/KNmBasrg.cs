/*
 * Exposes a COM-visible object that implements both the IKNmBasrg operations and the Midas
 * IAppServer provider calls by forwarding each call to a WCF service proxy held in com.
 * Set_Appserver must run first, because it builds that proxy; ProgramLogin keeps its input in
 * g_data_in so InicializaServer can rebuild the proxy and repeat the same login after a connection
 * failure. Each member reshapes COM variants (DBNull, scalars, object) into the object[] arguments
 * the contract takes, then maps failures to COMException. Some members retry once after
 * rebuilding, and others report the fixed inactivity Message instead. Dispose ends the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using Midas;

namespace KNmBasrgBD
{
    #region Interfaces         
    /// <summary>
    /// The array-shaped arguments are typed as object so COM clients can pass variant arrays. Each
    /// implementation casts or wraps them to the object[] that the matching WCF operation expects.
    /// </summary>
    [ComVisible(true)]
    [Guid("80C91F61-4A9D-4655-89FD-A5CDFDF12582")]
    public interface IKNmBasrg
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams
                               , string pStTipUsua, string pStCodUsua,
                               out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
    #endregion Interfaces         

    #region Application Class
    /// <summary>
    /// AutoDual generates a class interface that covers every public member, including the
    /// IAppServer provider calls. Late-bound COM clients can reach those calls through the ProgId
    /// as well as through IKNmBasrg.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3B795137-270F-419D-943C-CCC207CB2E8F")]
    [ProgId("KNmBasrgBD.KNmBasrg")]
    public class KNmBasrg : IKNmBasrg, IAppServer, IDisposable
    {
        /// <summary>
        /// This fixed user-facing notice says the inactivity time was exceeded and asks the user to
        /// log in again. Several members append it to the exception type name when a connection or
        /// timeout failure is not retried.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Stays null until Set_Appserver runs. A member called before that fails on this null
        /// reference inside its try block and reaches the caller as a COMException, while Dispose
        /// skips the channel entirely.
        /// </summary>
        ServiceReference.IKNmBasrgWCF com;

        /// <summary>
        /// Holds the input of the most recent ProgramLogin call. InicializaServer replays it after
        /// a reconnect, so each retry logs in with the same data the client last used.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output of a replayed login. Only InicializaServer reads g_Txterror, to build
        /// its exception text.
        /// </summary>
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Kept so that InicializaServer can rebuild the proxy with the same two values first
        /// passed to Set_Appserver.
        /// </summary>
        string g_valueA;
        string g_valueB;

        public KNmBasrg()
        {
        }

        /// <summary>
        /// Reconnects in two steps that must stay in this order: first a new channel, then the
        /// stored login replayed on it. A return of 1, which ProgramLogin also produces for
        /// connection and timeout failures, becomes a COMException carrying the error text; any
        /// other code counts as success.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        #region Members
        //declaración de Métodos       
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            // Each call builds a fresh wrapper and takes its channel, replacing whatever proxy com
            // held before. This is the only place com is assigned.
            KactusDiscovery.ServiceWrapper<ServiceReference.IKNmBasrgWCF> proxyFactory = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmBasrgWCF>(valueA, valueB);
            this.com = proxyFactory.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

       
        /// <summary>
        /// A null service result is returned as DBNull.Value, which COM interop marshals as a Null
        /// variant rather than an Empty one.
        /// </summary>
        public object AS_ApplyUpdates(
          string ProviderName,
          object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must come first or
            // faults would trigger a reconnect. TimeoutException is not a CommunicationException,
            // which is why it needs its own handler.
            try
            {
                var res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Retries exactly once on a rebuilt, re-logged-in channel, and this retry also
                // sets ErrorCount and OwnerData. If InicializaServer or the second call throws,
                // that exception leaves the method without being wrapped.
                InicializaServer();
                var res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                var res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (Exception ex)
            {
                // Here the type name and message are joined with no separator, whereas the later
                // members insert two spaces between them.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +
                      ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes "". Params of
        /// DBNull becomes "" and then the one-element array [""]. An object[] passes through
        /// unchanged, and any other value, such as 5, is wrapped as [5].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count,
          out int RecsOut, int Options,
          string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] paramsArray;
            if (Params is object[] && !(Params is DBNull))
            {
                paramsArray = (object[])Params;
            }
            else
            {
                paramsArray = new object[1];
                paramsArray[0] = Params;
            }

            // Retries once on both connection and timeout failures, using the same paramsArray
            // built above.
            try
            {
                var res = com.AS_GetRecords(ProviderName, Count,
                               out RecsOut, Options,
                               CommandText, ref paramsArray, ref OwnerData);
                // After the call, Params is reset to an empty string, so the caller does not
                // receive the array back. Any changes the service makes to paramsArray through ref
                // stay inside this method.
                Params = "";
                return res;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {                
                InicializaServer();
                var res = com.AS_GetRecords(ProviderName, Count,
                                   out RecsOut, Options,
                                   CommandText, ref paramsArray, ref OwnerData);
                Params = "";
                return res;

            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                var res = com.AS_GetRecords(ProviderName, Count,
                               out RecsOut, Options,
                               CommandText, ref paramsArray, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +
                      ex.Message);
            }



        }

        /// <summary>
        /// DBNull becomes the one-element array [""], and any other value is cast directly. Because
        /// the cast sits outside the try, a non-array value throws InvalidCastException to the
        /// caller instead of a COMException, while null passes the cast as a null array.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] dataArray;
            if (!(Data is DBNull))
            {
                dataArray = (object[])Data;
            }
            else
            {
                dataArray = new object[1];
                dataArray[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, dataArray);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Only connection failures reconnect and retry once. Timeouts are reported with
                // the inactivity Message, and the retried call itself is unprotected.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, dataArray);                
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +
                      ex.Message);
            }



        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: a single retry after reconnecting on
        /// CommunicationException, and COMException for faults, timeouts and other errors.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +
                      ex.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by ref to the service and back, and the retry after a reconnect passes
        /// the value left by the failed attempt.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +
                      ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as is, without array conversion. Only CommunicationException triggers a
        /// reconnect and one retry.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row,
                                    int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +
                      ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects. Connection failures become a COMException with the transport's own
        /// message, while timeouts get the inactivity Message.
        /// </summary>
        public void AS_Execute(string ProviderName,
          string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +
                      ex.Message);
            }
        }

        /// <summary>
        /// The input is saved to g_data_in before the cast and the call, so even a failed login's
        /// data is what InicializaServer replays later. A non-array input throws inside the try and
        /// becomes a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] p_DataIn = (object[])p_data_in;
                object[] TxtDataOut;

                int i = com.ProgramLogin(p_DataIn, out TxtDataOut, out p_txtError);
                p_data_out = TxtDataOut;
                return i;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {                
                // Connection and timeout failures do not throw. They return 1 with the error text
                // and a boxed 0 as output, and InicializaServer depends on that return code to
                // detect a failed re-login.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;                
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// A DBNull input becomes [""], and anything else is cast outside the try, so a non-array
        /// value escapes as InvalidCastException. The service's int result and output array are
        /// passed back unchanged.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] dataIn;
            if (pDataIN is DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
            {
                dataIn = (object[])pDataIN;
            }

            try
            {
                object[] TxtDataOut;
                int i = com.Generic(dataIn, out TxtDataOut);
                pDataOUT = TxtDataOut;
                return i;


            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Never reconnects, so connection and timeout failures are both reported as the
                // type name followed by the inactivity Message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +  Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName +
                      ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime directly without retrying. From here on, error texts join
        /// the type name and the message with two spaces.
        /// </summary>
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +
                      ex.Message);
            }
        }
        /// <summary>
        /// A plain pass-through of the program code, with the same no-retry mapping: faults keep
        /// their message, and connection or timeout failures show the inactivity Message.
        /// </summary>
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +
                      ex.Message);
            }
        }

        /// <summary>
        /// The program array is cast inside the try, so a non-array value becomes a COMException.
        /// The service's output array is returned through pDataOUT as an object.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams
                               , string pStTipUsua, string pStCodUsua,
                               out Object pDataOUT)
        {
            try
            {
                object[] p_DataIN = (object[])pArrPrograma;
                object[] TxtDataOut;

                com.BuscarPathProgramaArreglo(p_DataIN,pStParams                                          
                                          , pStTipUsua, pStCodUsua,
                                          out TxtDataOut);
                 pDataOUT = TxtDataOut;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  "+ Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +
                      ex.Message);
            }
        }

        /// <summary>
        /// Casts the input to object[] and returns the service's int result unchanged. It does not
        /// retry.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                object[] p_DataIN = (object[])pDataIN;
                return com.GenerarRMT(p_DataIN);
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +
                      ex.Message);
            }
        }

        /// <summary>
        /// Casts the input to object[] and forwards it. There is no result, and failures follow the
        /// same no-retry mapping as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                object[] p_DataIN = (object[])pDataIN;
                com.AsignaEmpresa(p_DataIN);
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +
                      ex.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, this member retries once after reconnecting on both connection and
        /// timeout failures. A non-array input fails the cast inside the try and becomes a
        /// COMException.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_DataIN = (object[])pDataIN;
                object[] TxtDataOut;
                                
                int i = com.EjecutarSQL(p_DataIN, out TxtDataOut, out pStError);
                pDataOUT = TxtDataOut;
                return i;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // The cast and locals are repeated here because variables declared inside the try
                // block are out of scope in its catch blocks.
                object[] p_DataIN = (object[])pDataIN;
                object[] TxtDataOut;
                int i = com.EjecutarSQL(p_DataIN, out TxtDataOut, out pStError);
                pDataOUT = TxtDataOut;
                return i;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object[] p_DataIN = (object[])pDataIN;
                object[] TxtDataOut;
                int i = com.EjecutarSQL(p_DataIN, out TxtDataOut, out pStError);
                pDataOUT = TxtDataOut;
                return i;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +
                      ex.Message);
            }

        }

       
        /// <summary>
        /// A faulted WCF channel throws if Close is called, so it is aborted instead, while any
        /// other state closes normally. The casts assume the proxy from ServiceWrapper is a WCF
        /// client channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
        #endregion Members
    }
    #endregion Application Class
}
