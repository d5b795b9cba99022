// Stand-in for the application server, not the real one: no database, its state kept in memory,
// each answer computed from the call's inputs. It serves IKFdRpcurWCF at
// net.tcp://localhost:{port}/IKFdRpcurWCF so the library's calls can run end to end.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KFdRpcurBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKFdRpcurWCF
    {
        public int Logins;
        public object Company;
        public List<string> Exits = new List<string>();
        public Dictionary<string, object> Providers = new Dictionary<string, object>();
        public string LastCommandText;
        public object[] LastParams;

        static string First(object[] data)
        {
            return data != null && data.Length > 0 ? Convert.ToString(data[0]) : "";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            if (First(pDataIN) == "")
            {
                pStError = "Usuario no informado";
                return 1;
            }
            Logins++;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Exits.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = First(pDataIN) == "" ? "Sentencia SQL vacia" : "";
            return pStError == "" ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Providers[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LastCommandText = CommandText;
            LastParams = Params;
            if (!Providers.ContainsKey(ProviderName))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            RecsOut = 1;
            return Providers[ProviderName];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = CommandText;
        }

        static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + (args.Length > 0 ? args[0] : "8523") + "/IKFdRpcurWCF";
            var host = new ServiceHost(new AppServer());
            host.AddServiceEndpoint(typeof(IKFdRpcurWCF), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            Console.WriteLine("Application server stand-in listening at " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
