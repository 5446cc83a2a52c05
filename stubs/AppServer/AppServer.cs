// Stand-in for the application server, a whole server program that is not rebuilt here. It hosts
// the contract ServiceReference.IKAcRPeCaWCF over net.tcp with one instance per session, answers
// each call from what it received, and prints one line per call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KAcRPeCaBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKAcRPeCaWCF
    {
        static int sessions;
        bool loggedIn;
        string salidas;
        object[] empresa;
        readonly List<string> providers = new List<string>();

        public static ServiceHost Start(int port, Type service = null)
        {
            ServiceHost host = new ServiceHost(service ?? typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKAcRPeCaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKAcRPeCaWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            ServiceHost host = Start(port);
            Console.WriteLine("Stand-in application server on port " + port + "; enter a line to stop");
            Console.ReadLine();
            host.Abort();
        }

        static string Text(object value)
        {
            object[] items = value as object[];
            if (items != null) return "[" + string.Join(", ", items.Select(Text)) + "]";
            byte[] bytes = value as byte[];
            return bytes != null ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value);
        }

        /// <summary>Prints the call and, unless it is the login, refuses it before a login.</summary>
        void Call(string operation, params object[] received)
        {
            Console.WriteLine(operation + " " + Text(received));
            if (operation != "ProgramLogin" && !loggedIn) throw new FaultException(operation + ": se requiere iniciar sesión");
        }

        void Provider(string operation, string provider, params object[] received)
        {
            Call(operation, new object[] { provider }.Concat(received).ToArray());
            if (!providers.Contains(provider)) providers.Add(provider);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Provider("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            OwnerData = Delta;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Provider("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Count;
            return Encoding.UTF8.GetBytes(Text(new object[] { ProviderName, CommandText, Params }));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Provider("AS_DataRequest", ProviderName, Data);
            return Text(Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Provider("AS_GetParams", ProviderName, OwnerData);
            return Text(new object[] { ProviderName, OwnerData });
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Provider("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            OwnerData = Text(new object[] { CommandText, Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", pDataIN);
            string user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string password = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            loggedIn = user != "" && password != "";
            pDataOUT = loggedIn ? new object[] { user, Interlocked.Increment(ref sessions) } : new object[0];
            pStError = loggedIn ? "" : "Usuario o clave vacíos";
            return loggedIn ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            salidas = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)(pStTipUsua + "/" + pStCodUsua + "/" + program + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
            empresa = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            pDataOUT = new object[] { Text(pDataIN), pDataIN.Length };
            pStError = "";
            return pDataIN.Length;
        }
    }
}
