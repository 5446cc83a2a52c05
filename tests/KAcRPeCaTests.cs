using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KAcRPeCaBD;
using KAcRPeCaBD.ServiceReference;
using Xunit;

/// <summary>
/// Drives KAcRPeCa as the COM client does, against the stand-in application server hosted on a
/// free loopback port for each test.
/// </summary>
public class KAcRPeCaTests : IDisposable
{
    /// <summary>
    /// Kept so that RestartHost can reopen a host at the same address the client already uses.
    /// </summary>
    readonly int port;
    ServiceHost host;
    readonly KAcRPeCa client = new KAcRPeCa();

    public KAcRPeCaTests()
    {
        // Port 0 makes the system pick a free port. The listener is stopped at once so that the
        // service host can bind that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = AppServer.AppServer.Start(port);
        client.Set_Appserver("localhost", port.ToString());
    }

    /// <summary>
    /// Abort shuts the host down at once, without waiting for open sessions to close.
    /// </summary>
    public void Dispose() { host.Abort(); }

    object[] Login()
    {
        object output; string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out output, out error));
        return (object[])output;
    }

    void RestartHost(Type service = null)
    {
        host.Abort();
        host = AppServer.AppServer.Start(port, service);
    }

    string GetRecords(object parameters, string commandText)
    {
        int recsOut; object owner = null;
        byte[] packet = (byte[])client.AS_GetRecords("Empleados", 7, out recsOut, 0, commandText, ref parameters, ref owner);
        Assert.Equal(7, recsOut);
        Assert.Equal("", parameters);
        return Encoding.UTF8.GetString(packet);
    }

    void AssertEjecutarSQL(string statement)
    {
        object output; string error;
        Assert.Equal(1, client.EjecutarSQL(new object[] { statement }, out output, out error));
        Assert.Equal(new object[] { "[" + statement + "]", 1 }, output);
    }

    static string ServerOutput(Action call)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { call(); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void ConnectAndLogin()
    {
        object[] data = Login();
        Assert.Equal("ana", data[0]);
    }

    [Fact]
    public void GetRecordsSendsProviderCommandAndParams()
    {
        Login();
        // The array { "a", 2 } reaches the server intact and prints as "[a, 2]".
        Assert.Equal("[Empleados, SELECT 1, [a, 2]]", GetRecords(new object[] { "a", 2 }, "SELECT 1"));
    }

    [Fact]
    public void GetRecordsShapesItsInput()
    {
        Login();
        // DBNull params are expected to arrive as an empty array and a null command text as an
        // empty string. A single 5 is expected to arrive wrapped as [5].
        Assert.Equal("[Empleados, , []]", GetRecords(DBNull.Value, null));
        Assert.Equal("[Empleados, SELECT 2, [5]]", GetRecords(5, "SELECT 2"));
    }

    [Fact]
    public void ApplyUpdatesHandsNullResultBackAsDBNull()
    {
        Login();
        int errors; object owner = "dueño";
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Empleados", "delta-1", 3, out errors, ref owner));
        Assert.Equal(0, errors);
        Assert.Equal("delta-1", owner);
    }

    [Fact]
    public void DataRequestSendsArrayAndDBNullAsArray()
    {
        Login();
        // An object array passes through as it is and DBNull becomes an empty array. Any other
        // value, such as a string, is expected to throw InvalidCastException.
        Assert.Equal("[x, 4]", client.AS_DataRequest("Empleados", new object[] { "x", 4 }));
        Assert.Equal("[]", client.AS_DataRequest("Empleados", DBNull.Value));
        Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("Empleados", "x"));
    }

    [Fact]
    public void GetProviderNamesListsProvidersUsed()
    {
        Login();
        object owner = null;
        client.AS_GetParams("Cargos", ref owner);
        client.AS_DataRequest("Nomina", DBNull.Value);
        Assert.Equal("Cargos,Nomina", client.AS_GetProviderNames());
    }

    [Fact]
    public void GetParams()
    {
        Login();
        object owner = "o1";
        Assert.Equal("[Cargos, o1]", client.AS_GetParams("Cargos", ref owner));
    }

    [Fact]
    public void RowRequest()
    {
        Login();
        object owner = null;
        Assert.Equal("fila", client.AS_RowRequest("Cargos", "fila", 3, ref owner));
        Assert.Equal(3, owner);
    }

    [Fact]
    public void Execute()
    {
        Login();
        object parameters = "p", owner = null;
        client.AS_Execute("Cargos", "DELETE X", ref parameters, ref owner);
        Assert.Equal("[DELETE X, p]", owner);
    }

    [Fact]
    public void GenericSendsArrayAndDBNullAsArray()
    {
        Login();
        object output;
        Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out output));
        Assert.Equal(new object[] { "a", "b" }, output);
        Assert.Equal(1, client.Generic(DBNull.Value, out output));
        Assert.Equal(new object[] { "" }, output);
    }

    [Fact]
    public void BuscarFechaServidor()
    {
        Login();
        // A one-minute margin on each side allows for the time between the server reading its
        // clock and this check.
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas()
    {
        Login();
        Assert.Contains("ActualizarSalidas [PRG7]", ServerOutput(() => client.ActualizarSalidas("PRG7")));
    }

    [Fact]
    public void BuscarPathProgramaArreglo()
    {
        Login();
        object output;
        client.BuscarPathProgramaArreglo(new object[] { "nm", "rh" }, "q", "A", "ana", out output);
        Assert.Equal(new object[] { "A/ana/nm?q", "A/ana/rh?q" }, output);
    }

    [Fact]
    public void GenerarRMT()
    {
        Login();
        Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
    }

    [Fact]
    public void AsignaEmpresa()
    {
        Login();
        Assert.Contains("AsignaEmpresa [E9]", ServerOutput(() => client.AsignaEmpresa(new object[] { "E9" })));
    }

    [Fact]
    public void EjecutarSQL()
    {
        Login();
        AssertEjecutarSQL("UPDATE T");
    }

    [Fact]
    public void RetryingCallsLogInAgainAfterTheSessionDrops()
    {
        Login();
        // The restarted host opens new sessions that are not logged in. A result here shows that
        // the client logged in again with its stored login data and repeated the call.
        RestartHost();
        Assert.Equal("[Empleados, SELECT 3, [a]]", GetRecords("a", "SELECT 3"));
    }

    /// <summary>The stand-in, with writes that take longer than the client waits.</summary>
    class SlowAppServer : AppServer.AppServer, IKAcRPeCaWCF
    {
        /// <summary>
        /// Static because WCF creates one instance per session, so the count covers all instances.
        /// </summary>
        public static int runs;

        /// <summary>
        /// Sleeps for a second, which is longer than the 500 ms timeout the test sets.
        /// </summary>
        static void Run() { Interlocked.Increment(ref runs); Thread.Sleep(1000); }

        public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Run(); ErrorCount = 0; return null;
        }

        public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Run(); pDataOUT = pDataIN; pStError = ""; return 1;
        }
    }

    [Fact]
    public void TimedOutWritesAreNotSentAgain()
    {
        RestartHost(typeof(SlowAppServer));
        client.Set_Appserver("localhost", port.ToString());
        Login();
        // Reaches the client's private field "com" by reflection and shortens that channel's
        // OperationTimeout. It runs again before the second call because a timeout leaves the
        // client with a new channel that has the default timeout.
        Action shortTimeout = () => ((IContextChannel)typeof(KAcRPeCa).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client)).OperationTimeout = TimeSpan.FromMilliseconds(500);
        object output; string error; int errors; object owner = null;
        shortTimeout();
        Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "UPDATE T" }, out output, out error));
        shortTimeout();
        Assert.Throws<COMException>(() => client.AS_ApplyUpdates("Empleados", "delta", 0, out errors, ref owner));
        // Two runs mean that each write reached the server once, and a retry would have raised the
        // count.
        Assert.Equal(2, SlowAppServer.runs);
        // The session is rebuilt after the timeout, so the next statement runs.
        Assert.Equal(1, client.EjecutarSQL(new object[] { "UPDATE T" }, out output, out error));
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        Login();
        client.Dispose();
        // After Dispose, any call is expected to fail as a COMException.
        Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { 1 }));
    }

    [Fact]
    public void ServiceFaultReachesCallerAsCOMException()
    {
        COMException fault = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        Assert.Contains("BuscarFechaServidor: se requiere iniciar sesión", fault.Message);
    }

    [Fact]
    public void ProgramLoginErrorPaths()
    {
        object output; string error;
        Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out output, out error));
        Assert.Equal("Usuario o clave vacíos", error);
        Assert.Throws<COMException>(() => client.ProgramLogin("ana", out output, out error));
        // With no server at all, the login is expected to return 0, with output 0 and a non-empty
        // error text.
        host.Abort();
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "clave" }, out output, out error));
        Assert.Equal(0, output);
        Assert.NotEmpty(error);
    }

    [Fact]
    public void RefusedLoginReplacesStoredLoginData()
    {
        Login();
        object output; string error;
        client.ProgramLogin(new object[] { "", "clave" }, out output, out error);
        RestartHost();
        COMException refused = Assert.Throws<COMException>(() => GetRecords("a", "SELECT 4"));
        Assert.Equal("Usuario o clave vacíos", refused.Message);
    }
}
