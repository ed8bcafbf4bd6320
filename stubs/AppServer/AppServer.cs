// Stand-in for the application server that KNmCaban reaches over WCF net.tcp (contract
// IKNmCabanWCF). It keeps its data in one in-memory SQLite database shared by all sessions; a
// provider is a table of it.
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KNmCabanBD.ServiceReference;

[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
public class AppServer : IKNmCabanWCF
{
    private static readonly SqliteConnection db = AbrirBase();
    private string usuario;
    private string empresa;

    public static ServiceHost Start(int port)
    {
        ServiceHost host = new ServiceHost(typeof(AppServer));
        host.AddServiceEndpoint(typeof(IKNmCabanWCF), new NetTcpBinding(SecurityMode.None),
            "net.tcp://localhost:" + port + "/KNmCabanWCF");
        host.Open();
        return host;
    }

    static void Main(string[] args)
    {
        ServiceHost host = Start(int.Parse(args[0]));
        Console.WriteLine("AppServer escuchando en " + host.Description.Endpoints[0].Address);
        Thread.Sleep(Timeout.Infinite);
    }

    private static SqliteConnection AbrirBase()
    {
        SqliteConnection con = new SqliteConnection("Data Source=:memory:");
        con.Open();
        new SqliteCommand("CREATE TABLE SALIDAS (PROGRAMA TEXT, USUARIO TEXT, FECHA TEXT); CREATE TABLE RMT (DATO TEXT)", con).ExecuteNonQuery();
        return con;
    }

    /// <summary>
    /// Runs sql with valores as @p0, @p1, ...; leer receives the reader and gives the result.
    /// </summary>
    private static R Ejecutar<R>(string sql, IList<object> valores, Func<IDataReader, R> leer)
    {
        lock (db)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, db))
            {
                for (int i = 0; valores != null && i < valores.Count; i++)
                    cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                using (IDataReader reader = cmd.ExecuteReader())
                    return leer(reader);
            }
        }
    }

    private static string Fila(IDataRecord reader)
    {
        object[] valores = new object[reader.FieldCount];
        reader.GetValues(valores);
        return string.Join(",", valores);
    }

    private static List<object> Filas(IDataReader reader, int maximo)
    {
        List<object> filas = new List<object>();
        while ((maximo == -1 || filas.Count < maximo) && reader.Read())
            filas.Add(Fila(reader));
        return filas;
    }

    private void Sesion()
    {
        if (usuario == null)
            throw new FaultException("Sesión no iniciada");
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
        Sesion();
        List<string> errores = new List<string>();
        foreach (string linea in Delta.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] valores = linea.Split(',');
            string[] nombres = new string[valores.Length];
            for (int i = 0; i < valores.Length; i++)
                nombres[i] = "@p" + i;
            try
            {
                Ejecutar("INSERT INTO " + ProviderName + " VALUES (" + string.Join(",", nombres) + ")", valores, r => r.RecordsAffected);
            }
            catch (SqliteException ex)
            {
                errores.Add(ex.Message);
            }
        }
        ErrorCount = errores.Count;
        return errores.Count == 0 ? null : string.Join("\n", errores);
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
        Sesion();
        string sql = CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText;
        List<object> filas = Ejecutar(sql, Params, r => Filas(r, Count));
        RecsOut = filas.Count;
        return string.Join("\n", filas);
    }

    public object AS_DataRequest(string ProviderName, object[] Data)
    {
        Sesion();
        return string.Join(",", Data);
    }

    public object AS_GetProviderNames()
    {
        Sesion();
        return string.Join(",", Ejecutar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, r => Filas(r, -1)));
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
        Sesion();
        return Ejecutar("SELECT * FROM " + ProviderName + " LIMIT 0", null, r =>
        {
            string[] columnas = new string[r.FieldCount];
            for (int i = 0; i < columnas.Length; i++)
                columnas[i] = r.GetName(i);
            return string.Join(",", columnas);
        });
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
        Sesion();
        return Ejecutar("SELECT * FROM " + ProviderName, null, r =>
        {
            while (r.Read())
                if (Convert.ToString(r.GetValue(0)) == Convert.ToString(Row))
                    return Fila(r);
            return null;
        });
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
        Sesion();
        OwnerData = Ejecutar(CommandText, Params == null ? null : new[] { Params }, r => r.RecordsAffected);
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
        {
            pDataOUT = null;
            pStError = "Usuario no válido";
            return 1;
        }
        usuario = pDataIN[0].ToString();
        pDataOUT = new object[] { usuario, DateTime.Now };
        pStError = null;
        return 0;
    }

    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
        Sesion();
        pDataOUT = pDataIN;
        return pDataIN.Length;
    }

    public DateTime BuscarFechaServidor()
    {
        Sesion();
        return DateTime.Now;
    }

    public void ActualizarSalidas(string pStCodProg)
    {
        Sesion();
        if (string.IsNullOrEmpty(pStCodProg))
            throw new FaultException("Programa no indicado");
        Ejecutar("INSERT INTO SALIDAS VALUES (@p0, @p1, @p2)", new object[] { pStCodProg, usuario, DateTime.Now }, r => r.RecordsAffected);
    }

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
    {
        Sesion();
        pDataOUT = new object[pArrPrograma.Length];
        for (int i = 0; i < pArrPrograma.Length; i++)
            pDataOUT[i] = empresa + "/" + pArrPrograma[i] + ".exe " + pStParams;
    }

    public int GenerarRMT(object[] pDataIN)
    {
        Sesion();
        int insertados = 0;
        foreach (object dato in pDataIN)
            insertados += Ejecutar("INSERT INTO RMT VALUES (@p0)", new[] { dato }, r => r.RecordsAffected);
        return insertados;
    }

    public void AsignaEmpresa(object[] pDataIN)
    {
        Sesion();
        empresa = Convert.ToString(pDataIN[0]);
    }

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
        Sesion();
        object[] valores = new object[pDataIN.Length - 1];
        Array.Copy(pDataIN, 1, valores, 0, valores.Length);
        try
        {
            pDataOUT = Ejecutar(pDataIN[0].ToString(), valores, r =>
            {
                List<object> filas = Filas(r, -1);
                return r.FieldCount == 0 ? new object[] { r.RecordsAffected } : filas.ToArray();
            });
            pStError = null;
            return 0;
        }
        catch (SqliteException ex)
        {
            pDataOUT = null;
            pStError = ex.Message;
            return 1;
        }
    }
}
