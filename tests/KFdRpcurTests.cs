using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KFdRpcurBD.ServiceReference;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KFdRpcurBD.Tests
{
    // Each test hosts the stand-in server on a loopback port and drives KFdRpcur as a COM client does.
    public class KFdRpcurTests : IDisposable
    {
        /// <summary>
        /// Every test listens on this one port, so the assembly-level attribute turns off parallel
        /// test runs to keep two hosts from binding it at once.
        /// </summary>
        const string Port = "8531";
        /// <summary>
        /// This is the tail of the COMException message expected after a timed-out call. The tests
        /// expect it prefixed by "System.TimeoutException", either directly or with two spaces,
        /// depending on the call.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// One server object outlives host restarts, because Open wraps this same instance each
        /// time. Logins, Exits and Providers therefore carry across DropSession, which is why a
        /// replayed login raises Logins from 1 to 2.
        /// </summary>
        readonly AppServer.AppServer server = new AppServer.AppServer();
        readonly KFdRpcur client = new KFdRpcur();
        /// <summary>
        /// Not readonly because DropSession replaces it with a freshly opened host.
        /// </summary>
        ServiceHost host;

        public KFdRpcurTests()
        {
            // The host is opened first so the endpoint is already listening when Set_Appserver
            // connects.
            host = Open();
            client.Set_Appserver("localhost", Port);
        }

        public void Dispose()
        {
            // Abort tears the host down at once instead of waiting for open sessions to close
            // gracefully.
            host.Abort();
        }

        ServiceHost Open()
        {
            var h = new ServiceHost(server);
            // This matches the address ServiceWrapper builds when T is IKFdRpcurWCF.
            h.AddServiceEndpoint(typeof(IKFdRpcurWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + Port + "/IKFdRpcurWCF");
            h.Open();
            return h;
        }

        // Closing the host and opening a new one on the same address drops the client's session,
        // which a call first puts in use.
        void DropSession()
        {
            client.BuscarFechaServidor();
            // The new host on the same address means later calls reach a listener, so any failure
            // comes from the stale session, not from a missing server.
            host.Close();
            host = Open();
        }

        int Login(string user, out object dataOut, out string error)
        {
            // The user is wrapped in a one-element array because a bare string is rejected with a
            // COMException (see NonArrayInput_BecomesComException).
            return client.ProgramLogin(new object[] { user }, out dataOut, out error);
        }

        byte[] Store(string provider, string packet)
        {
            int errorCount;
            object ownerData = "";
            var delta = Encoding.UTF8.GetBytes(packet);
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates(provider, delta, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            return delta;
        }

        object GetRecords(string provider, object parameters)
        {
            int recsOut;
            object ownerData = "";
            object packet = client.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
            // Whatever goes in (DBNull, 5 or an array), the client is expected to return the
            // parameters as an empty string.
            Assert.Equal("", parameters);
            return packet;
        }

        [Fact]
        public void SetAppserver_ConnectsToTheServerAtHostAndPort()
        {
            client.Dispose();
            // Nothing listens on 8539, so pointing the client there throws.
            Assert.ThrowsAny<Exception>(() => client.Set_Appserver("localhost", "8539"));
            // Pointing the disposed client back at Port works, and the next call reaches this
            // test's server.
            client.Set_Appserver("localhost", Port);
            client.ActualizarSalidas("P1");
            Assert.Equal(new[] { "P1" }, server.Exits);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServerAnswer_AndOneForARefusal()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ADMIN", out dataOut, out error));
            Assert.Equal(new object[] { "ADMIN" }, dataOut);
            Assert.Equal("", error);
            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Equal("Usuario no informado", error);
            Assert.Equal(1, server.Logins);
        }

        [Fact]
        public void NonArrayInput_BecomesComException()
        {
            object dataOut;
            string error;
            // Passing a string where an object[] is expected fails before anything reaches the
            // server.
            Assert.Throws<COMException>(() => client.ProgramLogin("ADMIN", out dataOut, out error));
            Assert.Throws<COMException>(() => client.EjecutarSQL("SELECT 1", out dataOut, out error));
        }

        [Fact]
        public void Generic_SendsDBNullAsOneEmptyString()
        {
            object dataOut;
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(2, client.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerDate()
        {
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheProgramExit()
        {
            client.ActualizarSalidas("KNM001");
            Assert.Equal(new[] { "KNM001" }, server.Exits);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsAPathForEachProgram()
        {
            object dataOut;
            client.BuscarPathProgramaArreglo(new object[] { "A", "B" }, "x=1", "U", "ADMIN", out dataOut);
            Assert.Equal(new object[] { "ADMIN/A?x=1", "ADMIN/B?x=1" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServerAnswer()
        {
            Assert.Equal(3, client.GenerarRMT(new object[] { "RMT", 2026, "12" }));
        }

        [Fact]
        public void AsignaEmpresa_SendsTheCompany()
        {
            client.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal("EMP01", server.Company);
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheServerResult()
        {
            object dataOut;
            string error;
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Provider_Reading()
        {
            var packet = Store("Clientes", "packet");
            Store("Empresas", "other");
            Assert.Equal("Clientes,Empresas", client.AS_GetProviderNames());
            Assert.Equal(packet, GetRecords("Clientes", DBNull.Value));
            object ownerData = "owner";
            Assert.Equal("owner", client.AS_GetParams("Clientes", ref ownerData));
            Assert.Equal("row", client.AS_RowRequest("Clientes", "row", 1, ref ownerData));
            // DBNull counts as one element here as in Generic, and a two-element array gives 2.
            Assert.Equal(1, client.AS_DataRequest("Clientes", DBNull.Value));
            Assert.Equal(2, client.AS_DataRequest("Clientes", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetRecords_WrapsAScalarParam_AndSendsNullCommandTextAsEmpty()
        {
            Store("Clientes", "packet");
            GetRecords("Clientes", 5);
            // A scalar parameter reaches the server wrapped as { 5 }.
            Assert.Equal(new object[] { 5 }, server.LastParams);
            // The null command text passed by GetRecords arrives as an empty string.
            Assert.Equal("", server.LastCommandText);
            GetRecords("Clientes", new object[] { 1, "b" });
            Assert.Equal(new object[] { 1, "b" }, server.LastParams);
        }

        [Fact]
        public void Provider_Writing()
        {
            var delta = Store("Clientes", "delta");
            Assert.Equal(delta, server.Providers["Clientes"]);
            object parameters = "", ownerData = "";
            client.AS_Execute("Clientes", "UPDATE", ref parameters, ref ownerData);
            Assert.Equal("UPDATE", ownerData);
        }

        [Fact]
        public void ServerFault_ComesBackAsComExceptionWithItsMessage()
        {
            var e = Assert.Throws<COMException>(() => GetRecords("Nadie", DBNull.Value));
            // The server's fault message comes through unchanged as the COMException message.
            Assert.Equal("Proveedor desconocido: Nadie", e.Message);
        }

        [Fact]
        public void DroppedSession_ReconnectsLogsInAgainAndRetries()
        {
            object dataOut;
            string error;
            Login("ADMIN", out dataOut, out error);
            var packet = Store("Clientes", "packet");
            DropSession();
            // The read succeeds after the drop because the server object kept Providers, and it
            // returns the bytes stored before the drop.
            Assert.Equal(packet, GetRecords("Clientes", DBNull.Value));
            // The count is 2: the original login plus one replay of the ADMIN input made when the
            // client reconnected.
            Assert.Equal(2, server.Logins);
        }

        // The server may have applied a call that timed out, so it is not sent again: the session
        // is renewed and the caller told, and the next call goes through.
        [Fact]
        public void TimedOutWrite_ReconnectsWithoutResending()
        {
            object dataOut;
            string error;
            Login("ADMIN", out dataOut, out error);
            DropSession();
            var e = Assert.Throws<COMException>(() => Store("Clientes", "delta"));
            // AS_ApplyUpdates reports the type name directly followed by the inactivity text.
            Assert.Equal("System.TimeoutException" + Inactivity, e.Message);
            DropSession();
            e = Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "UPDATE T SET N = N + 1" }, out dataOut, out error));
            // EjecutarSQL's message puts two spaces between the type name and the inactivity text.
            Assert.Equal("System.TimeoutException  " + Inactivity, e.Message);
            // The count is 3: the first login plus one replay for each of the two drops, although
            // neither call was resent.
            Assert.Equal(3, server.Logins);
            // No Set_Appserver is needed here, because the renewed session already works.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
        }

        [Fact]
        public void DroppedSession_WithARefusedReplayedLogin_ThrowsTheServerError()
        {
            object dataOut;
            string error;
            Login("", out dataOut, out error);
            DropSession();
            var e = Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // Login("") was refused earlier, yet its input is still replayed after the drop, and
            // the server's refusal text comes back instead of the timeout message.
            Assert.Equal("Usuario no informado", e.Message);
        }

        // The first call after a dropped session fails with a timeout under Mono; a new channel follows.
        string FailureAfterDrop(Action call)
        {
            DropSession();
            var message = Assert.Throws<COMException>(call).Message;
            // This gives the next round of DropSession a working channel for its own
            // BuscarFechaServidor call.
            client.Set_Appserver("localhost", Port);
            return message;
        }

        [Fact]
        public void DroppedSession_WithoutRetry_ReportsTheInactivityMessage()
        {
            object dataOut, parameters = "", ownerData = "";
            string error;
            // No login happened in this test. Each of these calls fails after a drop with the
            // timeout message, and only BuscarFechaServidor uses the two-space form.
            Assert.Equal("System.TimeoutException" + Inactivity, FailureAfterDrop(() => client.AS_DataRequest("Clientes", DBNull.Value)));
            Assert.Equal("System.TimeoutException" + Inactivity, FailureAfterDrop(() => client.AS_Execute("Clientes", "UPDATE", ref parameters, ref ownerData)));
            Assert.Equal("System.TimeoutException" + Inactivity, FailureAfterDrop(() => client.Generic(DBNull.Value, out dataOut)));
            Assert.Equal("System.TimeoutException  " + Inactivity, FailureAfterDrop(() => client.BuscarFechaServidor()));
            DropSession();
            // After a drop, ProgramLogin does not throw; it returns 1 with a non-empty error text.
            Assert.Equal(1, Login("ADMIN", out dataOut, out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            client.Dispose();
            Assert.Throws<COMException>(() => client.ActualizarSalidas("KNM001"));
            // After Dispose the call throws before reaching the server, so Exits stays empty.
            Assert.Empty(server.Exits);
        }
    }
}
