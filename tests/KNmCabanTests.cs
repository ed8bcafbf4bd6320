using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmCabanBD;
using Xunit;

/// <summary>
/// Drives KNmCaban as a COM client does, against the stand-in application server started on a
/// free loopback port for each test.
/// </summary>
public class KNmCabanTests : IDisposable
{
    /// <summary>
    /// Static so that each instance gets a new number (xUnit creates one instance per test).
    /// Interlocked keeps the increment atomic if instances are built concurrently.
    /// </summary>
    private static int tablas;
    private readonly int port;
    private ServiceHost host;
    private readonly KNmCaban knm = new KNmCaban();
    /// <summary>
    /// Gives CLIENTES1, CLIENTES2 and so on. The shared database keeps its tables between tests, so
    /// a reused name would make CREATE TABLE fail or mix rows.
    /// </summary>
    private readonly string tabla = "CLIENTES" + Interlocked.Increment(ref tablas);
    private object datos;
    private object owner;
    private string error;
    private int cuenta;

    public KNmCabanTests()
    {
        // Port 0 lets the system pick a free port. The listener stops at once so AppServer can
        // bind that port.
        TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        port = ((IPEndPoint)libre.LocalEndpoint).Port;
        libre.Stop();
        host = AppServer.Start(port);
        knm.Set_Appserver("localhost", port.ToString());
    }

    public void Dispose()
    {
        host.Abort();
    }

    private int Login()
    {
        // Returns ProgramLogin's code, which the tests expect to be 0 on success.
        return knm.ProgramLogin(new object[] { "admin", "clave" }, out datos, out error);
    }

    private void CrearTabla()
    {
        Login();
        // Leaves three rows, (1,Ana), (2,Luis) and (3,Eva), that later asserts count on.
        knm.EjecutarSQL(new object[] { "CREATE TABLE " + tabla + " (CODIGO TEXT, NOMBRE TEXT)" }, out datos, out error);
        knm.AS_ApplyUpdates(tabla, "1,Ana\n2,Luis\n3,Eva", 0, out cuenta, ref owner);
    }

    /// <summary>The server drops every session: a new host takes the same port.</summary>
    private void Caida()
    {
        host.Abort();
        // The same port keeps KNmCaban's stored address valid, but the new host has no login. The
        // static database keeps every table.
        host = AppServer.Start(port);
    }

    [Fact]
    public void ProgramLogin_DevuelveLosDatosDelServidorOSuError()
    {
        Assert.Equal(0, Login());
        Assert.Equal("admin", ((object[])datos)[0]);
        Assert.IsType<DateTime>(((object[])datos)[1]);

        // An empty user gives code 1, the message and a null datos.
        Assert.Equal(1, knm.ProgramLogin(new object[] { "", "" }, out datos, out error));
        Assert.Equal("Usuario no válido", error);
        Assert.Null(datos);
    }

    [Fact]
    public void Proveedor_GuardaLeeYCambiaFilas()
    {
        CrearTabla();
        Assert.Equal(DBNull.Value, knm.AS_ApplyUpdates(tabla, "4,Ana", 0, out cuenta, ref owner));
        Assert.Equal(0, cuenta);
        // One value for two columns makes SQLite fail, so an error string comes back and the count
        // is 1.
        Assert.IsType<string>(knm.AS_ApplyUpdates(tabla, "4", 0, out cuenta, ref owner));
        Assert.Equal(1, cuenta);

        object parametros = "";
        // The table now holds 4 rows. An empty CommandText reads the whole table, and Count 2
        // keeps only the first two, joined by newlines.
        Assert.Equal("1,Ana\n2,Luis", knm.AS_GetRecords(tabla, 2, out cuenta, 0, "", ref parametros, ref owner));
        Assert.Equal(2, cuenta);
        Assert.Equal("2,Luis", knm.AS_RowRequest(tabla, "2", 0, ref owner));
        Assert.Contains(tabla, ((string)knm.AS_GetProviderNames()).Split(','));
        Assert.Equal("CODIGO,NOMBRE", knm.AS_GetParams(tabla, ref owner));

        parametros = "Eva";
        // Rows 1 Ana, 2 Luis and 4 Ana differ from Eva, so 3 rows go and AS_Execute leaves 3 in
        // owner.
        knm.AS_Execute(tabla, "DELETE FROM " + tabla + " WHERE NOMBRE <> @p0", ref parametros, ref owner);
        Assert.Equal(3, owner);
        Assert.Equal("a,1", knm.AS_DataRequest(tabla, new object[] { "a", 1 }));
    }

    [Fact]
    public void Generic_DevuelveLoEnviado()
    {
        Login();
        Assert.Equal(2, knm.Generic(new object[] { "x", 7 }, out datos));
        Assert.Equal(new object[] { "x", 7 }, datos);
    }

    [Fact]
    public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
    {
        Login();
        // Allows a minute either way around the call.
        Assert.InRange(knm.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_RegistraElProgramaYElUsuario()
    {
        Login();
        knm.ActualizarSalidas(tabla);
        // Filters by this test's unique name, since SALIDAS is shared with every other test.
        // Expects program and logged-in user.
        knm.EjecutarSQL(new object[] { "SELECT PROGRAMA, USUARIO FROM SALIDAS WHERE PROGRAMA = @p0", tabla }, out datos, out error);
        Assert.Equal(new object[] { tabla + ",admin" }, datos);
    }

    [Fact]
    public void BuscarPathProgramaArreglo_UsaLaEmpresaAsignada()
    {
        Login();
        knm.AsignaEmpresa(new object[] { "EMP01" });
        // Each path is company, slash, program, ".exe " and the params.
        knm.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-v", "A", "admin", out datos);
        Assert.Equal(new object[] { "EMP01/NM001.exe -v", "EMP01/NM002.exe -v" }, datos);
    }

    [Fact]
    public void GenerarRMT_CuentaLasFilasInsertadas()
    {
        Login();
        Assert.Equal(2, knm.GenerarRMT(new object[] { "R1", "R2" }));
    }

    [Fact]
    public void EjecutarSQL_DevuelveFilasOElErrorDeSQL()
    {
        CrearTabla();
        // Values after the SQL fill @p0 onward: code "3" gives Eva.
        Assert.Equal(0, knm.EjecutarSQL(new object[] { "SELECT NOMBRE FROM " + tabla + " WHERE CODIGO = @p0", "3" }, out datos, out error));
        Assert.Equal(new object[] { "Eva" }, datos);

        // A SQLite failure gives code 1, its message in error and a null datos.
        Assert.Equal(1, knm.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out datos, out error));
        Assert.Contains("no such table", error);
        Assert.Null(datos);
    }

    [Fact]
    public void Dispose_CierraElCanal()
    {
        Login();
        knm.Dispose();
        Assert.Throws<COMException>(() => knm.BuscarFechaServidor());
    }

    [Fact]
    public void Set_Appserver_CierraElCanalAnterior()
    {
        // Reads the private channel field before Set_Appserver replaces it.
        ICommunicationObject anterior = (ICommunicationObject)typeof(KNmCaban)
            .GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(knm);
        knm.Set_Appserver("localhost", port.ToString());
        Assert.Equal(CommunicationState.Closed, anterior.State);
    }

    /// <summary>
    /// Under Mono a dropped session surfaces as TimeoutException; these members retry on it.
    /// </summary>
    [Fact]
    public void TrasUnaCaida_ReintentanConUnNuevoLogin()
    {
        // After each drop the call still succeeds. The row added after the first drop shows up in
        // the read after the second, and the count after the third is 4, so each member logged in
        // again and retried.
        CrearTabla();
        object parametros = "";
        Caida();
        Assert.Equal(DBNull.Value, knm.AS_ApplyUpdates(tabla, "4,Eva", 0, out cuenta, ref owner));
        Caida();
        Assert.Equal("1,Ana\n2,Luis\n3,Eva\n4,Eva", knm.AS_GetRecords(tabla, -1, out cuenta, 0, "", ref parametros, ref owner));
        Caida();
        Assert.Equal(0, knm.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM " + tabla }, out datos, out error));
        Assert.Equal(new object[] { "4" }, datos);
    }

    [Fact]
    public void TrasUnaCaida_LosDemasAvisanDeLaInactividad()
    {
        object parametros = null;
        Action[] llamadas =
        {
            () => knm.AS_DataRequest(tabla, new object[] { "a" }),
            () => knm.AS_GetProviderNames(),
            () => knm.AS_GetParams(tabla, ref owner),
            () => knm.AS_RowRequest(tabla, "1", 0, ref owner),
            () => knm.AS_Execute(tabla, "SELECT 1", ref parametros, ref owner),
            () => knm.Generic(new object[] { "x" }, out datos),
            () => knm.BuscarFechaServidor(),
            () => knm.ActualizarSalidas("NM001"),
            () => knm.AsignaEmpresa(new object[] { "EMP01" }),
            () => knm.BuscarPathProgramaArreglo(new object[] { "NM001" }, "", "A", "admin", out datos),
            () => knm.GenerarRMT(new object[] { "R1" }),
        };
        foreach (Action llamada in llamadas)
        {
            // Logging in first means the drop, not a missing session, is what fails the call. The
            // Set_Appserver at the end gives the next member a fresh channel.
            Login();
            Caida();
            COMException ex = Assert.Throws<COMException>(llamada);
            Assert.Contains("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            knm.Set_Appserver("localhost", port.ToString());
        }
    }

    [Fact]
    public void FallaDelServicio_EsCOMExceptionSinReintento()
    {
        // Without a login the service fault surfaces as a COMException carrying the fault's own
        // message.
        COMException ex = Assert.Throws<COMException>(() => knm.AS_GetProviderNames());
        Assert.Equal("Sesión no iniciada", ex.Message);
    }

    [Fact]
    public void ProgramLogin_TrasUnaCaida_DevuelveCeroYElError()
    {
        Login();
        Caida();
        // Logging in after a drop still returns 0; the failure shows only in datos being 0 and a
        // non-empty error.
        Assert.Equal(0, Login());
        Assert.Equal(0, datos);
        Assert.False(string.IsNullOrEmpty(error));
    }

    [Fact]
    public void AS_GetRecords_AjustaParamsYCommandText()
    {
        CrearTabla();
        // A lone non-array value is sent as @p0, so 5 + 1 gives "6". Afterwards parametros reads
        // "".
        object parametros = 5;
        Assert.Equal("6", knm.AS_GetRecords(tabla, -1, out cuenta, 0, "SELECT @p0 + 1", ref parametros, ref owner));
        Assert.Equal("", parametros);

        parametros = DBNull.Value;
        // DBNull arrives as empty text: typeof gives "text" and the value is empty.
        Assert.Equal("text:", knm.AS_GetRecords(tabla, -1, out cuenta, 0, "SELECT typeof(@p0) || ':' || @p0", ref parametros, ref owner));
        Assert.Equal("1,Ana\n2,Luis\n3,Eva", knm.AS_GetRecords(tabla, -1, out cuenta, 0, null, ref parametros, ref owner));
    }

    [Fact]
    public void DBNull_SeEnviaComoTextoVacio()
    {
        Login();
        Assert.Equal("", knm.AS_DataRequest(tabla, DBNull.Value));
        // DBNull goes out as a one-item array holding "", so Generic counts 1 and echoes it.
        Assert.Equal(1, knm.Generic(DBNull.Value, out datos));
        Assert.Equal(new object[] { "" }, datos);
    }
}
