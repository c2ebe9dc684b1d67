/*
 * Logs in to the application server named by the first two arguments and adds every argument after
 * the fifth as newline-separated UTF-8 rows to the provider named by the fifth. It then prints the
 * row count, the provider's rows and the server date; a refused login prints the reason and
 * returns 1.
 */
using System;
using System.Linq;
using System.Text;
using KNmBasrgBD;

// Lo que hace un programa cliente de Kactus con KNmBasrgBD:
// Ejemplo <host:puerto> <servicio> <usuario> <clave> <proveedor> <fila>...
class Ejemplo
{
    static int Main(string[] args)
    {
        using (KNmBasrg kactus = new KNmBasrg())
        {
            kactus.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            object ownerData = null;
            int errores, recsOut;
            kactus.AS_ApplyUpdates(args[4], Encoding.UTF8.GetBytes(string.Join("\n", args.Skip(5))), 0, out errores, ref ownerData);
            object parametros = DBNull.Value;
            // Count -1 asks for all rows instead of a limit.
            byte[] filas = (byte[])kactus.AS_GetRecords(args[4], -1, out recsOut, 0, "", ref parametros, ref ownerData);
            Console.WriteLine("RecsOut: " + recsOut);
            Console.WriteLine(Encoding.UTF8.GetString(filas));
            Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());
        }
        return 0;
    }
}
