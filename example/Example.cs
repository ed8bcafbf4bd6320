// Does the COM client's part: it loads KNmCaban, points it at the application server and calls
// each member once. Usage: Example.exe host port user password
using System;
using KNmCabanBD;

class Example
{
    /// <summary>
    /// Makes a reply printable: DBNull prints as the word DBNull, an object array as its items
    /// inside braces (a login reply prints as { admin, time }), and anything else goes through
    /// Convert.ToString.
    /// </summary>
    static string Texto(object valor)
    {
        if (valor is DBNull)
            return "DBNull";
        return valor is object[] ? "{ " + string.Join(", ", (object[])valor) + " }" : Convert.ToString(valor);
    }

    static void Main(string[] args)
    {
        KNmCaban server = new KNmCaban();
        // Only stores the address. args must hold host, port, user and password, in that order.
        server.Set_Appserver(args[0], args[1]);
        // owner starts null and goes by ref into each AS_ call, so each call sees what the
        // previous one left. AS_Execute leaves the changed-row count there.
        object datos, owner = null, parametros;
        string error;
        int n;
        Console.WriteLine("ProgramLogin: " + server.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) + " " + Texto(datos) + " " + error);

        server.EjecutarSQL(new object[] { "CREATE TABLE CLIENTES (CODIGO TEXT, NOMBRE TEXT)" }, out datos, out error);
        Console.WriteLine("EjecutarSQL (CREATE TABLE CLIENTES): " + Texto(datos) + " " + error);
        // Delta holds one row per line with comma-separated values; n receives the number of
        // failed rows.
        Console.WriteLine("AS_ApplyUpdates: " + Texto(server.AS_ApplyUpdates("CLIENTES", "1,Ana\n2,Luis\n3,Eva", 0, out n, ref owner)) + " errores " + n);
        // A single string rather than an array stands for @p0. Count -1 asks for every row.
        parametros = "2";
        Console.WriteLine("AS_GetRecords: " + Texto(server.AS_GetRecords("CLIENTES", -1, out n, 0, "SELECT * FROM CLIENTES WHERE CODIGO >= @p0", ref parametros, ref owner)) + " (" + n + " filas)");
        Console.WriteLine("AS_RowRequest 2: " + Texto(server.AS_RowRequest("CLIENTES", "2", 0, ref owner)));
        Console.WriteLine("AS_GetProviderNames: " + Texto(server.AS_GetProviderNames()));
        Console.WriteLine("AS_GetParams: " + Texto(server.AS_GetParams("CLIENTES", ref owner)));
        parametros = "Ana María";
        server.AS_Execute("CLIENTES", "UPDATE CLIENTES SET NOMBRE = @p0 WHERE CODIGO = '1'", ref parametros, ref owner);
        Console.WriteLine("AS_Execute: " + Texto(owner) + " filas cambiadas");
        Console.WriteLine("AS_DataRequest: " + Texto(server.AS_DataRequest("CLIENTES", new object[] { "a", 1, 2.5 })));
        Console.WriteLine("Generic: " + server.Generic(new object[] { "x", 7 }, out datos) + " " + Texto(datos));
        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        server.ActualizarSalidas("NM001");
        server.AsignaEmpresa(new object[] { "EMP01" });
        server.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-v", "A", args[2], out datos);
        Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));
        Console.WriteLine("GenerarRMT: " + server.GenerarRMT(new object[] { "R1", "R2" }));
        // The first item is the SQL, and the rest fill @p0, @p1 and so on in order.
        Console.WriteLine("EjecutarSQL: " + server.EjecutarSQL(new object[] { "SELECT * FROM SALIDAS WHERE PROGRAMA = @p0", "NM001" }, out datos, out error) + " " + Texto(datos));
        // After Dispose, further calls on this object fail.
        server.Dispose();
    }
}
