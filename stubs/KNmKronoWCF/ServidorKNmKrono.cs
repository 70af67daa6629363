// Stand-in for the application server behind IKNmKronoWCF, which can't be had here: a small
// net.tcp host on loopback whose answers come from each call's arguments and from what earlier
// calls stored. Not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmKronoBD.ServiceReference;

namespace KNmKronoWCF
{
    //Bajo Mono, sin IncludeExceptionDetailInFaults el cliente no recibe el texto de una FaultException
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKNmKrono : IKNmKronoWCF
    {
        //paquetes de datos aplicados a cada proveedor, compartidos por todas las sesiones
        static readonly Dictionary<string, List<byte[]>> proveedores = new Dictionary<string, List<byte[]>>();
        string usuario;
        object[] empresa;
        string salidas;

        static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("KNmKronoWCF escuchando en net.tcp://localhost:" + args[0] + "/KNmKronoWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKNmKrono));
            host.AddServiceEndpoint(typeof(IKNmKronoWCF), new NetTcpBinding(), "net.tcp://localhost:" + puerto + "/KNmKronoWCF");
            host.Open();
            return host;
        }

        void ValidarSesion()
        {
            if (usuario == null)
                throw new FaultException("La sesión no ha iniciado con ProgramLogin");
        }

        List<byte[]> Proveedor(string ProviderName, bool crear)
        {
            List<byte[]> paquetes;
            if (!proveedores.TryGetValue(ProviderName, out paquetes))
            {
                if (!crear)
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                proveedores[ProviderName] = paquetes = new List<byte[]>();
            }
            return paquetes;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            lock (proveedores)
                Proveedor(ProviderName, true).Add((byte[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            lock (proveedores)
            {
                List<byte[]> paquetes = Proveedor(ProviderName, false);
                byte[][] leidos = (Count == -1 ? paquetes : paquetes.Take(Count)).ToArray();
                RecsOut = leidos.Length;
                return leidos.SelectMany(p => p).ToArray();
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            lock (proveedores)
                return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            lock (proveedores)
                return Proveedor(ProviderName, false).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Params = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIN = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(usuarioIN))
            {
                pDataOUT = null;
                pStError = "Usuario vacío";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario, DateTime.Now };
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
            salidas = pStCodProg;
            Console.WriteLine("ActualizarSalidas: " + salidas);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(pStParams + "\\" + p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN;
            Console.WriteLine("AsignaEmpresa: " + string.Join(",", empresa));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            string sql = pDataIN[0] as string;
            if (string.IsNullOrEmpty(sql))
            {
                pDataOUT = null;
                pStError = "Texto SQL vacío";
                return 1;
            }
            pDataOUT = new object[] { sql };
            pStError = "";
            return 0;
        }
    }
}
