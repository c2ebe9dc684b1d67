// Stand-in for the Kactus application server, which can't be had here: hosts IKNmBasrgWCF over
// net.tcp, one instance per session, keeps the providers' rows in memory and computes every
// answer from what it receives. Prints one line per call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmBasrgBD.ServiceReference;

namespace KNmBasrgWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKNmBasrg : IKNmBasrgWCF
    {
        // proveedor -> filas de texto, compartido por todas las sesiones
        static readonly Dictionary<string, List<string>> Proveedores = new Dictionary<string, List<string>>();

        string usuario;
        string empresa;

        public static ServiceHost Abrir(string hostPuerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKNmBasrg));
            host.AddServiceEndpoint(typeof(IKNmBasrgWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + hostPuerto + "/KNmBasrgWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Abrir(args.Length > 0 ? args[0] : "127.0.0.1:8731");
            Console.WriteLine("KNmBasrgWCF en " + host.Description.Endpoints[0].Address + " (Enter para terminar)");
            Console.ReadLine();
            host.Close();
        }

        static string Texto(object valor)
        {
            if (valor is object[] arreglo) return "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
            if (valor is byte[] bytes) return "byte[" + bytes.Length + "]";
            return Convert.ToString(valor);
        }

        void Recibir(string operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
            if (usuario == null)
                throw new FaultException("No se ha iniciado sesión en el servidor de aplicaciones");
        }

        static List<string> Filas(string proveedor)
        {
            if (!Proveedores.TryGetValue(proveedor, out List<string> filas))
                Proveedores[proveedor] = filas = new List<string>();
            return filas;
        }

        static byte[] Bytes(IEnumerable<string> filas)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", filas));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            List<string> errores = new List<string>();
            lock (Proveedores)
            {
                List<string> filas = Filas(ProviderName);
                foreach (string fila in Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (filas.Contains(fila)) errores.Add(fila); else filas.Add(fila);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : Bytes(errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibir("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            string[] filtros = Params.OfType<string>().ToArray();
            List<string> filas;
            lock (Proveedores)
                filas = Filas(ProviderName).Where(f => filtros.All(f.Contains)).ToList();
            if (Count != -1) filas = filas.Take(Count).ToList();
            RecsOut = filas.Count;
            return Bytes(filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibir("AS_DataRequest", ProviderName, Data);
            return string.Join(";", Data);
        }

        public object AS_GetProviderNames()
        {
            Recibir("AS_GetProviderNames");
            lock (Proveedores)
                return string.Join(";", Proveedores.Where(p => p.Value.Count > 0).Select(p => p.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibir("AS_GetParams", ProviderName);
            lock (Proveedores)
                return Filas(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibir("AS_RowRequest", ProviderName, Row, RequestType);
            lock (Proveedores)
                return Filas(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibir("AS_Execute", ProviderName, CommandText, Params);
            lock (Proveedores)
                Filas(ProviderName).RemoveAll(f => f == CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Texto(pDataIN) + ")");
            string usu = Convert.ToString(pDataIN[0]);
            if (usu == "" || Convert.ToString(pDataIN[1]) == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            usuario = usu;
            pDataOUT = new object[] { usu };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibir("Generic", pDataIN);
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibir("ActualizarSalidas", usuario, pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(c => (object)(c + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibir("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibir("AsignaEmpresa", pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("EjecutarSQL", pDataIN);
            string sentencia = Convert.ToString(pDataIN[0]);
            if (sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "No se recibió la sentencia SQL";
                return 1;
            }
            pDataOUT = new object[] { sentencia };
            pStError = "";
            return 0;
        }
    }
}
