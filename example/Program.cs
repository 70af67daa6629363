// Hace la parte del cliente MIDAS, que crea KNmKronoBD.KNmKrono por COM: uso "example servidor usuario"
using System;
using System.Text;
using KNmKronoBD;

class Program
{
    static void Main(string[] args)
    {
        using (KNmKrono krono = new KNmKrono())
        {
            // The first argument is the server as host:port, and the service name "KNmKronoWCF"
            // must match the path the host listens on.
            krono.Set_Appserver(args[0], "KNmKronoWCF");
            object dataOut;
            string txtError;
            int login = krono.ProgramLogin(new object[] { args[1] }, out dataOut, out txtError);
            // On success dataOut comes back as an object array, which is joined for display;
            // otherwise the error text in txtError is printed.
            Console.WriteLine("ProgramLogin: " + login + " " + (dataOut is object[] ? string.Join(" ", (object[])dataOut) : txtError));

            int errores;
            object owner = "";
            // The same owner object is passed by ref to both provider calls. The packet sent is
            // the UTF-8 text naming the user.
            object aplicado = krono.AS_ApplyUpdates("Empleados", Encoding.UTF8.GetBytes("paquete de " + args[1]), -1, out errores, ref owner);
            // A null result reaches the caller as DBNull, so that case is tested before printing.
            Console.WriteLine("AS_ApplyUpdates: " + (aplicado is DBNull ? "Null" : aplicado) + ", " + errores + " errores");
            int recs;
            object parametros = DBNull.Value;
            // A Count of -1 asks for every stored packet, as the tests do.
            object datos = krono.AS_GetRecords("Empleados", -1, out recs, 0, "", ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + recs + " paquetes, " + Encoding.UTF8.GetString((byte[])datos));
            Console.WriteLine("BuscarFechaServidor: " + krono.BuscarFechaServidor());
        }
    }
}
