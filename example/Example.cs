/*
 * Runs a console client against the application server, taking host, port, user and key from the
 * arguments. It logs in, sets company EMP1, writes two rows to the ciudades provider, reads every
 * row back and prints the server date. It returns 0, or 1 when the login fails.
 */
using System;

using KNmApldeBD;

namespace Example
{
    //ejemplo que hace la parte de un cliente COM: Example <host> <puerto> <usuario> <clave>
    public class Example
    {
        public static int Main(string[] args)
        {
            KNmAplde aplde = new KNmAplde();
            aplde.Set_Appserver(args[0], args[1]);

            object salida;
            string error;
            // A result of 1 marks a failed login, with the reason in error.
            int resultado = aplde.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
            Console.WriteLine("ProgramLogin: " + resultado);
            if (resultado == 1)
            {
                Console.WriteLine("Error: " + error);
                aplde.Dispose();
                return 1;
            }

            aplde.AsignaEmpresa(new object[] { "EMP1" });

            object owner = null;
            int errores;
            object filas = new object[] { new object[] { 1, "Bogota" }, new object[] { 2, "Medellin" } };
            aplde.AS_ApplyUpdates("ciudades", filas, 0, out errores, ref owner);

            int registros;
            object parametros = DBNull.Value;
            // A count of -1 asks for every row.
            foreach (object[] fila in (object[])aplde.AS_GetRecords("ciudades", -1, out registros, 0, "", ref parametros, ref owner))
            {
                Console.WriteLine("Fila: " + string.Join(", ", fila));
            }

            Console.WriteLine("Fecha del servidor: " + aplde.BuscarFechaServidor());

            aplde.Dispose();
            return 0;
        }
    }
}
