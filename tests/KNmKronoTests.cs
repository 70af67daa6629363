/*
 * Runs integration tests that drive a KNmKrono client over net.tcp against a ServidorKNmKrono host
 * inside the same process. xUnit builds a new instance for each test, so the constructor opens a
 * host on a fresh loopback port and connects one client, and Dispose closes both. The server keeps
 * its packet store in a static field, so the store outlives hosts and is shared between tests.
 * Each test therefore uses a provider name tied to its own port. The tests pin down how the client
 * converts results: null becomes DBNull, server faults become COMException, and timed-out or lost
 * sessions end with the Inactividad text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmKronoBD;
using KNmKronoWCF;
using Xunit;

// Cada prueba llama a KNmKrono como su cliente, contra el servidor de stubs/ alojado en un puerto libre de loopback
public class KNmKronoTests : IDisposable
{
    /// <summary>
    /// This is the message the tests expect at the end of a COMException when a call times out or a
    /// session is lost. EndsWith is used, so a prefix is allowed.
    /// </summary>
    const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    int puerto;
    ServiceHost host;
    KNmKrono krono;
    string proveedor;
    object owner = "";

    public KNmKronoTests()
    {
        // Binding to port 0 lets the OS pick a free port. Stopping the listener releases the port
        // for the ServiceHost.
        TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
        libre.Stop();
        host = ServidorKNmKrono.Abrir(puerto);
        krono = Conectar();
        // The port suffix keeps this test's packets apart in the shared static store. Without it,
        // counts such as the 2 asserted by GetParams would include packets from other tests.
        proveedor = "Empleados" + puerto;
    }

    public void Dispose()
    {
        // The client is closed before the host, so its channel still has a server on the other
        // end.
        krono.Dispose();
        host.Abort();
    }

    KNmKrono Conectar()
    {
        KNmKrono nuevo = new KNmKrono();
        nuevo.Set_Appserver("localhost:" + puerto, "KNmKronoWCF");
        return nuevo;
    }

    int Login(KNmKrono cliente, string usuario, out object dataOut, out string error)
    {
        return cliente.ProgramLogin(new object[] { usuario }, out dataOut, out error);
    }

    void Login(KNmKrono cliente)
    {
        object dataOut;
        string error;
        Assert.Equal(0, Login(cliente, "ana", out dataOut, out error));
    }

    /// <summary>
    /// Abort drops every open session and its per-session state, but the static packet store
    /// survives the new host.
    /// </summary>
    void Reiniciar()
    {
        host.Abort();
        host = ServidorKNmKrono.Abrir(puerto);
    }

    [Fact]
    public void ProgramLogin_y_Dispose()
    {
        object dataOut;
        string error;
        Assert.Equal(0, Login(krono, "ana", out dataOut, out error));
        Assert.Equal("ana", ((object[])dataOut)[0]);
        Assert.Equal(1, Login(krono, "", out dataOut, out error));
        Assert.NotEmpty(error);

        // After Dispose, any further call is expected to fail as a COMException.
        krono.Dispose();
        Assert.Throws<COMException>(() => krono.BuscarFechaServidor());
    }

    [Fact]
    public void ProgramLogin_sin_conexion_devuelve_error()
    {
        Login(krono);
        // With the host gone, login is expected to report failure through its return code of 1 and
        // its error text rather than throw.
        host.Abort();
        object dataOut;
        string error;
        Assert.Equal(1, Login(krono, "ana", out dataOut, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void Proveedor_aplica_y_lee_paquetes()
    {
        Login(krono);
        int errores;
        // The server returns null here, and the client is expected to hand back DBNull.Value.
        Assert.Equal(DBNull.Value, krono.AS_ApplyUpdates(proveedor, new byte[] { 1, 2 }, -1, out errores, ref owner));
        krono.AS_ApplyUpdates(proveedor, new byte[] { 3 }, -1, out errores, ref owner);
        Assert.Equal(0, errores);
        Assert.Contains(proveedor, ((string)krono.AS_GetProviderNames()).Split(','));
        Assert.Equal(2, krono.AS_GetParams(proveedor, ref owner));

        int recs;
        object parametros = DBNull.Value;
        // A Count of 1 takes only the first stored packet, {1, 2}, so recs is 1.
        Assert.Equal(new byte[] { 1, 2 }, krono.AS_GetRecords(proveedor, 1, out recs, 0, null, ref parametros, ref owner));
        Assert.Equal(1, recs);
        Assert.Equal("", parametros);

        // Un paquete cuya llamada vence mientras el servidor lo aplica no se envía otra vez
        ((IContextChannel)typeof(KNmKrono).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(krono)).OperationTimeout = TimeSpan.FromSeconds(1);
        // This reads the server's static packet dictionary, which AS_ApplyUpdates locks before it
        // adds a packet.
        object paquetes = typeof(ServidorKNmKrono).GetField("proveedores", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        ManualResetEventSlim tomado = new ManualResetEventSlim();
        // The thread holds that lock for 2 s, longer than the 1 s timeout, so the server-side call
        // blocks. The tomado event makes sure the lock is held before the client calls.
        Thread bloqueo = new Thread(() => { lock (paquetes) { tomado.Set(); Thread.Sleep(2000); } });
        bloqueo.Start();
        tomado.Wait();
        COMException ex = Assert.Throws<COMException>(() => krono.AS_ApplyUpdates(proveedor, new byte[] { 4 }, -1, out errores, ref owner));
        Assert.EndsWith(Inactividad, ex.Message);
        bloqueo.Join();
        // Once the lock is released, the blocked server call adds packet {4}. The pause gives it
        // time to finish, so the count goes from 2 to 3. A count of 4 would mean the client had
        // sent it again.
        Thread.Sleep(300);
        Assert.Equal(3, krono.AS_GetParams(proveedor, ref owner));
    }

    [Fact]
    public void DataRequest_RowRequest_y_Execute()
    {
        Login(krono);
        Assert.Equal("a,b", krono.AS_DataRequest(proveedor, new object[] { "a", "b" }));
        // A DBNull argument is expected to join to an empty string on the server.
        Assert.Equal("", krono.AS_DataRequest(proveedor, DBNull.Value));
        Assert.Equal("fila", krono.AS_RowRequest(proveedor, "fila", 0, ref owner));
        object parametros = null;
        krono.AS_Execute(proveedor, "actualizar", ref parametros, ref owner);
        Assert.Equal("actualizar", parametros);
    }

    [Fact]
    public void Llamadas_del_programa()
    {
        Login(krono);
        object dataOut;
        // The stub returns the input length and echoes the array. So 1 and {""} mean the client is
        // expected to send DBNull as a one-element array holding "".
        Assert.Equal(1, krono.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "" }, dataOut);
        // The server runs on the same machine, so its clock must be within a minute of the local
        // one.
        Assert.InRange(krono.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        krono.BuscarPathProgramaArreglo(new object[] { "nomina" }, "C:\\Programas", "A", "ana", out dataOut);
        // The path is the params, a backslash, the program name and ".exe".
        Assert.Equal(new object[] { "C:\\Programas\\nomina.exe" }, dataOut);
        Assert.Equal(2, krono.GenerarRMT(new object[] { "a", "b" }));
        krono.AsignaEmpresa(new object[] { "01" });
        krono.ActualizarSalidas("NM01");

        string error;
        Assert.Equal(0, krono.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "select 1" }, dataOut);
        Assert.Equal(1, krono.EjecutarSQL(new object[] { "" }, out dataOut, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void FaultException_llega_como_COMException()
    {
        Login(krono);
        int recs;
        object parametros = DBNull.Value;
        COMException ex = Assert.Throws<COMException>(() => krono.AS_GetRecords("Nadie", -1, out recs, 0, "", ref parametros, ref owner));
        // "Nadie" has no packets, so the server faults. The fault text is expected to arrive
        // unchanged as the COMException message.
        Assert.Equal("Proveedor desconocido: Nadie", ex.Message);
    }

    [Fact]
    public void Reconexion_tras_reiniciar_el_servidor()
    {
        Login(krono);
        int recs;
        krono.AS_ApplyUpdates(proveedor, new byte[] { 5 }, -1, out recs, ref owner);
        Reiniciar();
        object parametros = DBNull.Value;
        // The packet applied before the restart is still in the static store. The first client is
        // expected to read it back after the restart.
        Assert.Equal(new byte[] { 5 }, krono.AS_GetRecords(proveedor, -1, out recs, 0, "", ref parametros, ref owner));

        using (KNmKrono otro = Conectar())
        {
            Login(otro);
            Reiniciar();
            object dataOut;
            // For a second client that logged in before a restart, the next call is expected to
            // fail with the inactivity message.
            COMException ex = Assert.Throws<COMException>(() => otro.Generic(DBNull.Value, out dataOut));
            Assert.EndsWith(Inactividad, ex.Message);
        }
    }
}
