/*
 * Tests KNmAplde the way a COM client uses it, each against a ServidorAplicaciones hosted in the
 * same process on a free loopback port. The constructor picks the port, starts the host and points
 * the client at it, and Dispose tears both down. Most tests log in first because later calls run
 * on that session. The helpers wrap login, writes and reads, and Reiniciar replaces the host to
 * test reconnection. LlegadasTrasTiempoAgotado checks how often a timed-out call reaches the
 * server. The server's tables and Salidas are static, so every test sees rows and outputs left by
 * the others.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;

using AppServer;
using KNmApldeBD;
using Xunit;

namespace KNmApldeBD.Tests
{
    //pruebas de KNmAplde como lo usa un cliente COM, contra el servidor de reemplazo
    public class KNmApldeTests : IDisposable
    {
        readonly int puerto;
        ServiceHost host;
        readonly KNmAplde aplde = new KNmAplde();

        public KNmApldeTests()
        {
            // Port 0 lets the system choose a free port. The listener is stopped right away so the
            // host can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServidorAplicaciones.Iniciar(puerto);
            aplde.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            // Errors from disposing the client are ignored so that host.Close still runs, for
            // example after a test has already closed the host.
            try { aplde.Dispose(); } catch (Exception) { }
            host.Close();
        }

        //metodo para entrar con un usuario y una clave
        int Login(string clave, out object salida, out string error)
        {
            // The user is always "ana". Tests pass an empty key to make the login fail with "Falta
            // la clave".
            return aplde.ProgramLogin(new object[] { "ana", clave }, out salida, out error);
        }

        [Fact]
        public void ProgramLogin_returns_user_and_session_or_the_error_of_a_failed_login()
        {
            object salida;
            string error;

            Assert.Equal(0, Login("secreta", out salida, out error));
            object[] datos = (object[])salida;
            Assert.Equal("ana", datos[0]);
            Assert.False(string.IsNullOrEmpty((string)datos[1]));

            Assert.Equal(1, Login("", out salida, out error));
            Assert.Equal("Falta la clave", error);
        }

        //metodo para entrar con la clave valida
        void Login()
        {
            object salida;
            string error;
            Assert.Equal(0, Login("secreta", out salida, out error));
        }

        //metodo para escribir filas en un proveedor
        object Aplicar(string proveedor, params object[][] filas)
        {
            object owner = null;
            int errores;
            // ToArray<object> turns the object[][] into an object[] whose items are the rows,
            // which is the Delta shape the server casts back row by row.
            return aplde.AS_ApplyUpdates(proveedor, filas.ToArray<object>(), 0, out errores, ref owner);
        }

        //metodo para leer las filas de un proveedor
        object[] Registros(string proveedor, int cantidad, out int recs, ref object parametros)
        {
            object owner = null;
            return (object[])aplde.AS_GetRecords(proveedor, cantidad, out recs, 0, null, ref parametros, ref owner);
        }

        //escritor de consola que demora en el servidor la primera linea de la operacion y cuenta sus lineas
        class EscritorLento : TextWriter
        {
            readonly string operacion;
            /// <summary>
            /// Server threads can log concurrently, so the count is raised with Interlocked.
            /// </summary>
            public int Llegadas;

            public EscritorLento(string operacion)
            {
                this.operacion = operacion;
            }

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            /// <summary>
            /// The server logs each call as its name followed by a value. Only the first matching
            /// line sleeps 2 s, longer than the 1 s timeout set below, so only the first call times
            /// out. Later lines are only counted.
            /// </summary>
            public override void WriteLine(string linea)
            {
                if (linea.StartsWith(operacion) && Interlocked.Increment(ref Llegadas) == 1)
                    Thread.Sleep(2000);
            }
        }

        //metodo para contar las veces que la operacion llega al servidor cuando la primera agota el tiempo de espera
        int LlegadasTrasTiempoAgotado(string operacion, Action llamada)
        {
            // The private field com holds the channel. Shortening its OperationTimeout to 1 s lets
            // the slowed first call time out. The shorter timeout stays on the channel, so callers
            // use this helper last in their test.
            IContextChannel canal = (IContextChannel)typeof(KNmAplde).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(aplde);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
            EscritorLento escritor = new EscritorLento(operacion);
            TextWriter consola = Console.Out;
            Console.SetOut(escritor);
            try
            {
                // The timeout must reach the caller as a COMException whose message contains "El
                // tiempo de inactividad".
                Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(llamada).Message);
            }
            finally
            {
                Console.SetOut(consola);
            }
            // A count of 1 means the call reached the server once while the writer was installed.
            return escritor.Llegadas;
        }

        [Fact]
        public void ApplyUpdates_then_GetRecords_returns_the_rows()
        {
            Login();
            // The server answers null, and the test expects the client to hand back DBNull.Value
            // instead.
            Assert.Equal(DBNull.Value, Aplicar("clientes", new object[] { 1, "uno" }, new object[] { 2, "dos" }));

            int recs;
            object parametros = DBNull.Value;
            object[] filas = Registros("clientes", -1, out recs, ref parametros);
            Assert.Equal(2, recs);
            Assert.Equal(new object[] { 2, "dos" }, (object[])filas[1]);
            // Parameters sent as DBNull.Value are expected back as "".
            Assert.Equal("", parametros);

            parametros = new object[] { "a" };
            // A count of 1 takes one of the two rows, and recs reports 1.
            Assert.Single(Registros("clientes", 1, out recs, ref parametros));
            Assert.Equal(1, recs);

            // The third write times out on its first arrival, and the test expects no second
            // arrival.
            Assert.Equal(1, LlegadasTrasTiempoAgotado("AS_ApplyUpdates", () => Aplicar("clientes", new object[] { 3, "tres" })));
        }

        [Fact]
        public void GetProviderNames_lists_the_provider_written_to()
        {
            Login();
            Aplicar("ciudades", new object[] { 1, "Cali" });
            // Provider names come back as one comma-separated string, so the test splits it.
            Assert.Contains("ciudades", ((string)aplde.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void Execute_then_GetParams_returns_its_params()
        {
            Login();
            object owner = null;
            object parametros = new object[] { 7, "x" };
            aplde.AS_Execute("cargos", "UPDATE CARGOS", ref parametros, ref owner);
            // The server keeps the last Params given to AS_Execute for each provider and returns
            // them from AS_GetParams.
            Assert.Equal(new object[] { 7, "x" }, (object[])aplde.AS_GetParams("cargos", ref owner));
        }

        [Fact]
        public void RowRequest_returns_the_row_with_that_key()
        {
            Login();
            Aplicar("bancos", new object[] { 1, "uno" }, new object[] { 2, "dos" });
            object owner = null;
            // The row is found by its first column: key 2 gives {2, "dos"}.
            Assert.Equal(new object[] { 2, "dos" }, (object[])aplde.AS_RowRequest("bancos", 2, 0, ref owner));
        }

        [Fact]
        public void DataRequest_returns_matching_rows_sends_DBNull_as_empty_and_casts_other_values()
        {
            Login();
            // One row has "" as its key, so the DBNull request further down has a row to match.
            Aplicar("areas", new object[] { 1, "uno" }, new object[] { 2, "dos" }, new object[] { "", "vacia" }, new object[] { 3, "tres" });

            // Rows with keys 1 and 3 come back in table order, so the second is {3, "tres"}.
            object[] filas = (object[])aplde.AS_DataRequest("areas", new object[] { 1, 3 });
            Assert.Equal(new object[] { 3, "tres" }, (object[])filas[1]);
            Assert.Equal(2, filas.Length);
            // DBNull.Value is sent as "" and matches only the row keyed "".
            Assert.Equal(new object[] { "", "vacia" }, (object[])((object[])aplde.AS_DataRequest("areas", DBNull.Value))[0]);

            // A value that is neither an array nor DBNull throws InvalidCastException in the
            // client.
            Assert.Throws<InvalidCastException>(() => aplde.AS_DataRequest("areas", 1));
        }

        [Fact]
        public void Generic_returns_the_items_followed_by_user_and_company()
        {
            Login();
            aplde.AsignaEmpresa(new object[] { "EMP1" });
            object salida;

            // The server returns the item count and appends the session's user and company: {"a",
            // 5} becomes {"a", 5, "ana", "EMP1"} with result 2.
            Assert.Equal(2, aplde.Generic(new object[] { "a", 5 }, out salida));
            Assert.Equal(new object[] { "a", 5, "ana", "EMP1" }, (object[])salida);

            // DBNull.Value is sent as a single "" item, so the count is 1.
            Assert.Equal(1, aplde.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "", "ana", "EMP1" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_server_time()
        {
            Login();
            // Client and server share a clock here, so a one-minute window on either side is
            // enough.
            Assert.InRange(aplde.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_records_the_program_for_the_user()
        {
            Login();
            aplde.ActualizarSalidas("NMSAL");
            // Salidas is shared by every test, so the check looks for the entry instead of
            // comparing the whole list.
            Assert.Contains("NMSAL ana", ServidorAplicaciones.Salidas);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_a_line_per_program()
        {
            Login();
            object salida;
            aplde.BuscarPathProgramaArreglo(new object[] { "NM1", "NM2" }, "-p", "A", "ana", out salida);
            // Each program becomes its name plus ".exe", then the params, user type and user,
            // separated by spaces.
            Assert.Equal(new object[] { "NM1.exe -p A ana", "NM2.exe -p A ana" }, (object[])salida);
        }

        [Fact]
        public void GenerarRMT_returns_the_count_of_items()
        {
            Login();
            Assert.Equal(3, aplde.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_returns_the_rows_and_their_count()
        {
            Login();
            Aplicar("sedes", new object[] { 1, "uno" }, new object[] { 2, "dos" });
            object salida;
            string error;
            // The server's pattern ignores case, so lowercase SQL is accepted.
            Assert.Equal(2, aplde.EjecutarSQL(new object[] { "select * from sedes" }, out salida, out error));
            Assert.Equal(new object[] { 1, "uno" }, (object[])((object[])salida)[0]);
            Assert.Equal("", error);

            Assert.Equal(1, LlegadasTrasTiempoAgotado("EjecutarSQL", () => aplde.EjecutarSQL(new object[] { "select * from sedes" }, out salida, out error)));
        }

        [Fact]
        public void Service_errors_reach_the_caller()
        {
            Login();
            int recs;
            object parametros = DBNull.Value;
            // The server's FaultException reaches the caller as a COMException with the same
            // message.
            COMException falla = Assert.Throws<COMException>(() => Registros("noexiste", -1, out recs, ref parametros));
            Assert.Equal("Proveedor desconocido: noexiste", falla.Message);

            object salida;
            string error;
            // The server accepts only SELECT * FROM a provider. Anything else gives -1 and an
            // error naming that form.
            Assert.Equal(-1, aplde.EjecutarSQL(new object[] { "DELETE FROM sedes" }, out salida, out error));
            Assert.Contains("SELECT * FROM", error);
        }

        //metodo para cerrar el servidor y abrir uno nuevo en el mismo puerto
        void Reiniciar()
        {
            // The new host starts with no sessions, so the user and company the old session held
            // are gone. The static tables keep their rows.
            host.Close();
            host = ServidorAplicaciones.Iniciar(puerto);
        }

        [Fact]
        public void GetRecords_after_a_restart_reconnects_and_replays_the_login()
        {
            Login();
            aplde.AsignaEmpresa(new object[] { "EMP1" });
            Aplicar("paises", new object[] { 1, "Colombia" });
            Reiniciar();

            int recs;
            object parametros = DBNull.Value;
            // The read succeeds after the restart, so the client must reconnect. The row written
            // before the restart is still there.
            Assert.Single(Registros("paises", -1, out recs, ref parametros));
            object salida;
            aplde.Generic(new object[] { "a" }, out salida);
            // The user is "ana" again because the login is replayed. The company is null because
            // AsignaEmpresa is not replayed.
            Assert.Equal(new object[] { "a", "ana", null }, (object[])salida);
        }

        [Fact]
        public void Reconnect_with_a_failed_login_throws_its_error()
        {
            object salida;
            string error;
            // This login fails for the missing key, and that failed login is what the reconnect
            // replays.
            Login("", out salida, out error);
            Reiniciar();

            int recs;
            object parametros = DBNull.Value;
            // The replayed login's error text is thrown as a COMException.
            Assert.Equal("Falta la clave", Assert.Throws<COMException>(() => Registros("paises", -1, out recs, ref parametros)).Message);
        }

        //metodo para crear otro cliente conectado y con sesion
        KNmAplde Conectado()
        {
            object salida;
            string error;
            // Each client gets its own channel and its own server session.
            KNmAplde cliente = new KNmAplde();
            cliente.Set_Appserver("localhost", puerto.ToString());
            cliente.ProgramLogin(new object[] { "ana", "secreta" }, out salida, out error);
            return cliente;
        }

        [Fact]
        public void Calls_while_the_server_is_down_report_it()
        {
            Login();
            KNmAplde fecha = Conectado();
            KNmAplde login = Conectado();
            // The host stays closed, so every call below finds the server down.
            host.Close();

            object salida;
            string error;

            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => aplde.Generic(DBNull.Value, out salida)).Message);
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);

            // ProgramLogin does not throw while the server is down. The test expects 0, a salida
            // of 0 and a non-empty error.
            Assert.Equal(0, login.ProgramLogin(new object[] { "ana", "secreta" }, out salida, out error));
            Assert.Equal(0, salida);
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
