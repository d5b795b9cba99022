// Plays the COM client: creates KFdRpcurBD.KFdRpcur by its ProgId, connects to the application
// server, logs in and makes a few calls, printing what each returns.
using System;
using System.Text;
using KFdRpcurBD;
using Microsoft.VisualBasic;

class Program
{
    static void Main(string[] args)
    {
        string host = args.Length > 0 ? args[0] : "localhost";
        string port = args.Length > 1 ? args[1] : "8523";
        string user = args.Length > 2 ? args[2] : "ADMIN";

        // CreateObject goes through COM, so the class must be registered under this ProgId; the
        // returned object is then cast to its interface.
        var client = (IKFdRpcur)Interaction.CreateObject("KFdRpcurBD.KFdRpcur");
        // The same object also implements Midas.IAppServer, which carries the provider calls used
        // below.
        var appServer = (Midas.IAppServer)client;
        client.Set_Appserver(host, port);

        object dataOut;
        string error;
        int login = client.ProgramLogin(new object[] { user }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + error);
        if (login == 0)
        {
            Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());

            int sql = client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + sql + " " + ((object[])dataOut)[0]);

            int errorCount, recsOut;
            object ownerData = "", parameters = DBNull.Value;
            appServer.AS_ApplyUpdates("Clientes", Encoding.UTF8.GetBytes("packet"), 0, out errorCount, ref ownerData);
            object packet = appServer.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " " + Encoding.UTF8.GetString((byte[])packet));

            client.ActualizarSalidas("EXAMPLE");
            Console.WriteLine("ActualizarSalidas: done");
        }
        ((IDisposable)client).Dispose();
        Console.WriteLine("Dispose: done");
    }
}
