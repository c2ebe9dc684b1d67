/*
 * Drives KNmBasrg as a client program against ServidorKNmBasrg, which is hosted in the same
 * process, with a fresh host and client for each test. Helpers log in as ana, load rows into a
 * provider, and restart the host on the same port to drop the session while the stored rows stay.
 * The tests check what each call returns and how DBNull arguments reach the server. They also
 * check that lost sessions are recovered and that server faults and lost connections surface as
 * COMException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmBasrgWCF;
using Xunit;

namespace KNmBasrgBD.Tests
{
    // Cada prueba abre su propio servidor sustituto en 127.0.0.1 y usa KNmBasrg como un programa cliente.
    public class KNmBasrgTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own port; field initializers
        /// run before the constructor, so the port is known when the host opens.
        /// </summary>
        readonly string hostPuerto = "127.0.0.1:" + PuertoLibre();
        readonly KNmBasrg kactus = new KNmBasrg();
        ServiceHost host;
        object ownerData;

        public KNmBasrgTests()
        {
            host = ServidorKNmBasrg.Abrir(hostPuerto);
            // The service name must match the path segment that Abrir gives the endpoint.
            kactus.Set_Appserver(hostPuerto, "KNmBasrgWCF");
        }

        public void Dispose()
        {
            host.Abort();
        }

        static int PuertoLibre()
        {
            // Port 0 lets the system pick an unused port; stopping the listener frees it for the
            // host to bind.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            return puerto;
        }

        static byte[] Filas(string texto)
        {
            return Encoding.UTF8.GetBytes(texto);
        }

        int Entrar(string clave = "secreto")
        {
            object datos;
            string error;
            return kactus.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
        }

        void Cargar(string proveedor, string filas)
        {
            // The server rejects calls made before a login, so loading logs in first; the error
            // count is not checked.
            Entrar();
            int errores;
            kactus.AS_ApplyUpdates(proveedor, Filas(filas), 0, out errores, ref ownerData);
        }

        void Reabrir()
        {
            // The new host knows none of the client's sessions, but the rows survive because the
            // server keeps them in a static dictionary.
            host.Abort();
            host = ServidorKNmBasrg.Abrir(hostPuerto);
        }

        [Fact]
        public void ProgramLogin_devuelve_los_datos_del_servidor_o_su_rechazo()
        {
            object datos;
            string error;
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);
            host.Abort();
            // With the host gone, login reports failure by returning 1 rather than throwing.
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
        }

        [Fact]
        public void AS_GetRecords_envia_Params_DBNull_valor_o_arreglo_y_los_devuelve_vacios()
        {
            Cargar("LEER", "1;Ana;Cali\n2;Luis;Cali\n3;Eva;Pasto");
            int recs;
            object parametros = DBNull.Value;
            // Count 2 keeps the first two of the three rows, and the DBNull Params comes back as
            // an empty string.
            Assert.Equal(Filas("1;Ana;Cali\n2;Luis;Cali"), kactus.AS_GetRecords("LEER", 2, out recs, 0, null, ref parametros, ref ownerData));
            Assert.Equal(2, recs);
            Assert.Equal("", parametros);
            parametros = "Pasto";
            Assert.Equal(Filas("3;Eva;Pasto"), kactus.AS_GetRecords("LEER", -1, out recs, 0, "", ref parametros, ref ownerData));
            parametros = new object[] { "Cali", "Luis" };
            // Every filter must match: row 1 has Cali but not Luis, and row 3 has neither, so only
            // row 2 is returned.
            Assert.Equal(Filas("2;Luis;Cali"), kactus.AS_GetRecords("LEER", -1, out recs, 0, "", ref parametros, ref ownerData));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_devuelve_DBNull_sin_errores_y_la_respuesta_con_errores()
        {
            Entrar();
            int errores;
            // No row is stored yet, so the server answers null and the client hands back DBNull.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("APLICAR", Filas("1;Ana\n2;Luis"), 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
            // 2;Luis is already stored, so it comes back as the one error while 3;Eva is added.
            Assert.Equal(Filas("2;Luis"), kactus.AS_ApplyUpdates("APLICAR", Filas("2;Luis\n3;Eva"), 0, out errores, ref ownerData));
            Assert.Equal(1, errores);
        }

        [Fact]
        public void AS_GetProviderNames_AS_GetParams_y_AS_RowRequest_devuelven_la_respuesta_del_servidor()
        {
            Cargar("PROVEEDOR", "a\nb");
            Assert.Contains("PROVEEDOR", ((string)kactus.AS_GetProviderNames()).Split(';'));
            // The server gives the provider's row count here, and AS_RowRequest takes a zero-based
            // index, so row 1 is b.
            Assert.Equal(2, kactus.AS_GetParams("PROVEEDOR", ref ownerData));
            Assert.Equal("b", kactus.AS_RowRequest("PROVEEDOR", 1, 0, ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_envia_DBNull_como_cadena_vacia()
        {
            Entrar();
            // DBNull reaches the server as an empty string, so the joined result is empty.
            Assert.Equal("", kactus.AS_DataRequest("DATOS", DBNull.Value));
            Assert.Equal("a;b", kactus.AS_DataRequest("DATOS", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_Execute_llega_al_servidor()
        {
            Cargar("EJECUTAR", "a\nb");
            object parametros = null;
            kactus.AS_Execute("EJECUTAR", "a", ref parametros, ref ownerData);
            // AS_Execute removes rows equal to the command text, so only b remains.
            Assert.Equal(1, kactus.AS_GetParams("EJECUTAR", ref ownerData));
        }

        [Fact]
        public void Generic_envia_DBNull_como_cadena_vacia()
        {
            Entrar();
            object datos;
            Assert.Equal(1, kactus.Generic(DBNull.Value, out datos));
            // DBNull arrives as a one-element array holding an empty string, so the count is 1;
            // empresa stays null until AsignaEmpresa runs.
            Assert.Equal(new object[] { "ana", null, "" }, datos);
        }

        [Fact]
        public void AsignaEmpresa_llega_a_la_sesion()
        {
            Entrar();
            kactus.AsignaEmpresa(new object[] { "EMP01" });
            object datos;
            Assert.Equal(1, kactus.Generic(new object[] { "x" }, out datos));
            Assert.Equal(new object[] { "ana", "EMP01", "x" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            Entrar();
            // The server runs in this process on the same clock, so a one-minute window is enough.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_lleva_el_programa_al_servidor()
        {
            Entrar();
            StringWriter salida = new StringWriter();
            TextWriter consola = Console.Out;
            // The server prints each call to this process's console; finally restores the original
            // writer even if the call throws.
            Console.SetOut(salida);
            try { kactus.ActualizarSalidas("KNmPrueba"); }
            finally { Console.SetOut(consola); }
            Assert.Contains("ActualizarSalidas(ana, KNmPrueba)", salida.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_las_rutas_del_servidor()
        {
            Entrar();
            object datos;
            kactus.BuscarPathProgramaArreglo(new object[] { "KNmA", "KNmB" }, "-x", "U", "ana", out datos);
            // The server appends .exe to each program code, then the parameters after a space.
            Assert.Equal(new object[] { "KNmA.exe -x", "KNmB.exe -x" }, datos);
        }

        [Fact]
        public void GenerarRMT_devuelve_el_valor_del_servidor()
        {
            Entrar();
            Assert.Equal(3, kactus.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_devuelve_datos_o_el_error_del_servidor()
        {
            Entrar();
            object datos;
            string error;
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1" }, datos);
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("No se recibió la sentencia SQL", error);
        }

        [Fact]
        public void Una_sesion_perdida_se_recupera_con_el_ultimo_login_o_falla_con_su_rechazo()
        {
            Cargar("RECUPERAR", "1;Ana");
            Reabrir();
            int recs;
            object parametros = DBNull.Value;
            // The session was dropped, yet the call succeeds: the client logs in again with the
            // last credentials, and the rows loaded before the restart are still there.
            Assert.Equal(Filas("1;Ana"), kactus.AS_GetRecords("RECUPERAR", -1, out recs, 0, "", ref parametros, ref ownerData));
            // This refused login becomes the last one, so the next recovery repeats it and the
            // server's refusal arrives as the exception message.
            Assert.Equal(1, Entrar(""));
            Reabrir();
            COMException ex = Assert.Throws<COMException>(() => kactus.AS_GetRecords("RECUPERAR", -1, out recs, 0, "", ref parametros, ref ownerData));
            Assert.Equal("Usuario y clave son obligatorios", ex.Message);
        }

        [Fact]
        public void Los_errores_del_servidor_y_la_conexion_perdida_llegan_como_COMException()
        {
            object datos;
            COMException ex = Assert.Throws<COMException>(() => kactus.Generic(DBNull.Value, out datos));
            Assert.Equal("No se ha iniciado sesión en el servidor de aplicaciones", ex.Message);
            Entrar();
            host.Abort();
            ex = Assert.Throws<COMException>(() => kactus.Generic(DBNull.Value, out datos));
            // A lost connection also surfaces as COMException, with a message that ends in the
            // inactivity notice.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            Entrar();
            kactus.Dispose();
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }
    }
}
