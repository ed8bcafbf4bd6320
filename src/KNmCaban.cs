/*
 * Bridges COM clients to a sessionful WCF service: KNmCaban implements IKNmCaban and the Midas
 * IAppServer members by forwarding each call to the IKNmCabanWCF channel held in com.
 * Set_Appserver builds that channel, and ProgramLogin logs in and records its input so the session
 * can be replayed. For most IAppServer members and EjecutarSQL, a CommunicationException makes
 * InicializaServer rebuild the channel from the stored arguments, log in again, and retry the call
 * once; three of them do the same on a TimeoutException. Other failures reach the COM caller as
 * COMException, and Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.InteropServices;
using Midas;
using KNmCabanBD.ServiceReference;

namespace KNmCabanBD
{
    /// <summary>
    /// ComVisible with a fixed ProgId and class GUID lets COM clients create this class by name or
    /// CLSID; AutoDual generates a dual class interface from its public members, so changing their
    /// order or signatures changes the interface early-bound clients were built against.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KNmCabanBD.KNmCaban")]
    [Guid("EA905466-63D2-40F4-A331-36A557650F49")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmCaban : IKNmCaban, IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy channel to the service, cast to IClientChannel by Set_Appserver and Dispose. It
        /// stays null until Set_Appserver runs, so a forwarding call made earlier hits a
        /// NullReferenceException inside its try and reaches the caller as a COMException.
        /// </summary>
        private IKNmCabanWCF com;
        /// <summary>
        /// Login input recorded by ProgramLogin and replayed by InicializaServer whenever the
        /// channel is rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Out targets for the replayed login in InicializaServer; g_Txterror becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint arguments saved by Set_Appserver so InicializaServer can build an identical
        /// channel after a lost connection.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Text placed after the exception type name when a timeout or lost connection is reported
        /// instead of retried; it tells the user the inactivity time was exceeded and to log in
        /// again.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Public parameterless constructor needed for COM activation; nothing is connected until
        /// Set_Appserver is called.
        /// </summary>
        public KNmCaban() { }

        /// <summary>
        /// Reconnects after a lost channel by rebuilding it from g_valueA and g_valueB and
        /// repeating the login with g_data_in, so it relies on Set_Appserver and ProgramLogin
        /// having already run on this instance.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            // Only a result of 1 counts as a failed login; any other value, including the 0
            // ProgramLogin returns when the new channel cannot communicate either, lets the
            // caller's retry go ahead.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Must be called before any other member, since every call goes through com. A new channel
        /// replaces the old one, which is aborted first, so its session is released even when it
        /// has dropped.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;

            /*Libero el canal anterior*/
            if (com != null)
                ((IClientChannel)com).Abort();

            /*Obtengo el canal de comunicación*/
            com = new KactusDiscovery.ServiceWrapper<IKNmCabanWCF>(valueA, valueB).Channel;
        }

      private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #region IAppServer Members
        
        /// <summary>
        /// Forwards the update packet. FaultException is caught before CommunicationException
        /// because it derives from it, and the compiler rejects the reverse order. A lost
        /// connection or a timeout triggers one reconnect and one retry; the retried call sits
        /// inside the catch block, so its own exceptions reach the caller as they are, not as
        /// COMException.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName,
                                        Object Delta,
                                        int MaxErrors,
                                    out int ErrorCount,
                                    ref Object OwnerData)
        {
            try
            {
                Object res;
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant rather than an Empty one.
                if (res == null)
                    return DBNull.Value;
                else return res;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                Object res;
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                else return res;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                Object res;
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                return DBNull.Value;
                else return res;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Normalizes the COM arguments before the call: a null CommandText becomes an empty
        /// string, and Params is turned into the object[] the service contract requires.
        /// </summary>
        public Object AS_GetRecords(String ProviderName,
                              int Count,
                        out int RecsOut,
                              int Options,
                              String CommandText,
                          ref Object Params,
                          ref Object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            Object[] obj;

            // Examples: Params DBNull first becomes "" and is then wrapped as obj = {""}; Params 5
            // becomes {5}; an object[] {1, 2} is passed as it is.
            if (Params is Object[] && !(Params is DBNull))
                obj = (Object[])Params;
            else
            {
                obj = new Object[1];
                obj[0] = Params;
            }
               
            try
            {
                Object res;
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                // After every successful call the caller's Params comes back as an empty string,
                // whatever the service placed in obj.
                Params = "";
                return res;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Same reconnect-and-retry as AS_ApplyUpdates, reusing the already normalized obj.
                InicializaServer();
                Object res;
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                Object res;
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return res;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A non-DBNull Data must be an object[]; the cast runs before the try, so any other type
        /// throws InvalidCastException straight to the caller. DBNull is sent as the one-element
        /// array {""}.
        /// </summary>
        public Object AS_DataRequest(String ProviderName,
                                        Object Data)
             
        {
            Object[] obj;
            if (!(Data is DBNull))
                obj = (object[])Data;
            else
            {
                obj = new Object[1];
                obj[0] = "";
            }
                    
            try
            {
               return com.AS_DataRequest(ProviderName, obj); 
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (TimeoutException et)
            {
                // Unlike AS_ApplyUpdates, a timeout is not retried here; the caller gets the
                // exception type name followed by MensajeInactividad.
                throw new System.Runtime.InteropServices.COMException(et.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same mapping as AS_DataRequest: reconnect and retry on a lost connection, inactivity
        /// message on a timeout.
        /// </summary>
        public Object AS_GetProviderNames()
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
            catch (TimeoutException et)
            {
                throw new System.Runtime.InteropServices.COMException(et.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
            
        }

        /// <summary>
        /// Follows the AS_GetProviderNames pattern; OwnerData travels by ref to the service and
        /// back.
        /// </summary>
        public Object AS_GetParams(String ProviderName,
                                ref Object OwnerData)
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
            catch (TimeoutException et)
            {
                throw new System.Runtime.InteropServices.COMException(et.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Follows the AS_GetProviderNames pattern, passing Row and RequestType through unchanged.
        /// </summary>
        public Object AS_RowRequest(String ProviderName,
                                          Object Row,
                                             int RequestType,
                                      ref Object OwnerData)
             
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
            catch (TimeoutException et)
            {
                throw new System.Runtime.InteropServices.COMException(et.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
            
        }

        /// <summary>
        /// AS_Execute never reconnects: a lost connection is reported as a COMException with the
        /// WCF message, just as a FaultException is.
        /// </summary>
        public void AS_Execute(String ProviderName,
                                 String CommandText,
                         ref object Params,
                         ref object OwnerData)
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
            catch (TimeoutException et)
            {
                throw new System.Runtime.InteropServices.COMException(et.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region Implementación COM

        /// <summary>
        /// Logs in over the current channel. p_data_in must be an object[]; it is stored in
        /// g_data_in before the call, so InicializaServer can replay it later even if this call
        /// fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataOUT;
                int linLogin = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return linLogin;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection failures and timeouts are returned instead of thrown: result 0,
                // p_data_out a boxed 0 and the message in p_txtError, which is why
                // InicializaServer does not throw in that case.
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
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }

        }

        /// <summary>
        /// DBNull input becomes {""}; anything else must be an object[], and that cast runs before
        /// the try. No reconnect is attempted: a lost connection or timeout becomes a COMException
        /// carrying MensajeInactividad.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] Data;
            if (pDataIN is DBNull)
            {
                Data = new object[1];
                Data[0] = "";
            }
            else
                Data = (object[])pDataIN;
            try
            {
                object[] res;
                int call = com.Generic(Data, out res);
                pDataOUT = res;
                return call;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Returns the service's date and time. This method and the next four share one mapping
        /// with no retry, putting two spaces between the exception type name and the text.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// pArrPrograma must be an object[]; the cast is inside the try, so a wrong type reaches
        /// the caller as a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrProgOutput;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrProgOutput);
                pDataOUT = arrProgOutput;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pDataIN is cast to object[] inside the try, as in BuscarPathProgramaArreglo, and the
        /// service's integer result is returned unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends pDataIN, cast to object[], and returns nothing; errors are mapped as in
        /// BuscarFechaServidor.
        /// </summary>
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
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's result code, with its output array in pDataOUT and error text in
        /// pStError. Along with AS_ApplyUpdates and AS_GetRecords, it is one of three methods that
        /// reconnect and retry on a timeout as well as on a lost connection; each retry repeats the
        /// cast of pDataIN.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pOut;
                int res = com.EjecutarSQL((object[])pDataIN, out pOut, out pStError);
                pDataOUT = pOut;
                return res;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object[] pOut;
                int res = com.EjecutarSQL((object[])pDataIN, out pOut, out pStError);
                pDataOUT = pOut;
                return res;
                
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object[] pOut;
                int res = com.EjecutarSQL((object[])pDataIN, out pOut, out pStError);
                pDataOUT = pOut;
                return res;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        #endregion

        #region IDisposable Members
        
        /// <summary>
        /// Does nothing if Set_Appserver never ran. A faulted channel is aborted because calling
        /// Close on it would throw; otherwise Close ends the session gracefully.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }

        #endregion
    }
}
