using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;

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
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServidorAplicaciones.Iniciar(puerto);
            aplde.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            try { aplde.Dispose(); } catch (Exception) { }
            host.Close();
        }

        //metodo para entrar con un usuario y una clave
        int Login(string clave, out object salida, out string error)
        {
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
    }
}
