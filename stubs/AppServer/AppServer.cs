// Stand-in: a small application server in place of the remote one that IKNmApldeWCF calls, whose
// own database and providers can't be had here. It keeps its tables in memory and answers every
// call from the call's input or from what earlier calls stored, so that KNmAplde can run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;
using System.Threading;

using KactusDiscovery;
using KNmApldeBD.ServiceReference;

namespace AppServer
{
    //servidor de aplicaciones de reemplazo, una instancia por sesion
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicaciones : IKNmApldeWCF
    {
        //las tablas de cada proveedor
        static readonly Dictionary<string, List<object[]>> Tablas = new Dictionary<string, List<object[]>>();

        //el ultimo comando de cada proveedor
        static readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();

        //las salidas de programas
        public static readonly List<string> Salidas = new List<string>();

        //el usuario y la empresa de la sesion
        string usuario;
        object empresa;

        //metodo para iniciar el servidor en el puerto dado
        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorAplicaciones));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmApldeWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKNmApldeWCF");

            TiposConocidosBehavior.Aplicar(endpoint);
            host.Open();
            Console.WriteLine("Escuchando en " + endpoint.Address);
            return host;
        }

        public static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        //metodo para escribir una linea por llamada
        static void Log(string operacion, object dato)
        {
            Console.WriteLine(operacion + " " + dato);
        }

        //metodo para obtener las filas de un proveedor, vacias si no existe
        static List<object[]> Filas(string ProviderName)
        {
            lock (Tablas)
            {
                List<object[]> filas;
                return Tablas.TryGetValue(ProviderName, out filas) ? filas.ToList() : new List<object[]>();
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName);
            lock (Tablas)
            {
                if (!Tablas.ContainsKey(ProviderName))
                    Tablas[ProviderName] = new List<object[]>();
                Tablas[ProviderName].AddRange(((object[])Delta).Cast<object[]>());
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName);
            lock (Tablas)
            {
                if (!Tablas.ContainsKey(ProviderName))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
            }
            List<object[]> filas = Filas(ProviderName);
            object[] datos = (Count < 0 ? filas : filas.Take(Count)).ToArray<object>();
            RecsOut = datos.Length;
            return datos;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName);
            return Filas(ProviderName).Where(f => Data.Contains(f[0])).ToArray<object>();
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames", "");
            lock (Tablas)
            {
                return string.Join(",", Tablas.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            lock (Parametros)
            {
                object valor;
                return Parametros.TryGetValue(ProviderName, out valor) ? valor : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName);
            return Filas(ProviderName).FirstOrDefault(f => Equals(f[0], Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName + " " + CommandText);
            lock (Parametros)
            {
                Parametros[ProviderName] = Params;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string clave = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
            Log("ProgramLogin", usuarioIN);
            pDataOUT = null;
            pStError = string.IsNullOrEmpty(usuarioIN) ? "Falta el usuario"
                : string.IsNullOrEmpty(clave) ? "Falta la clave" : "";
            if (pStError != "")
                return 1;

            usuario = usuarioIN;
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN.Length);
            pDataOUT = pDataIN.Concat(new object[] { usuario, empresa }).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor", "");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            string salida = pStCodProg + " " + usuario;
            Log("ActualizarSalidas", salida);
            lock (Salidas)
            {
                Salidas.Add(salida);
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma.Length);
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams + " " + pStTipUsua + " " + pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN.Length);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN[0]);
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", pDataIN[0]);
            Match consulta = Regex.Match(pDataIN[0] as string ?? "", @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!consulta.Success)
            {
                pDataOUT = null;
                pStError = "El servidor de reemplazo solo ejecuta SELECT * FROM <proveedor>";
                return -1;
            }
            pDataOUT = Filas(consulta.Groups[1].Value).ToArray<object>();
            pStError = "";
            return pDataOUT.Length;
        }
    }
}
