/*
 * A small FTP client over a real TCP connection to the host's first address. It reads the welcome
 * line on connect. Send writes one CRLF-ended command and reads one reply line. Transfer opens a
 * data connection, either passively to the port in the PASV reply or actively through a local
 * listener announced with PORT, then sends or reads data and collects the final reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DRADEVIO.Tests
{
    /// <summary>
    /// A plain FTP client over real sockets: one command, then its reply, as the server reads them.
    /// </summary>
    internal class FtpTestClient : IDisposable
    {
        /// <summary>
        /// The first address the host name resolves to. The tests use it to reach the server and to
        /// hold ports on the same address.
        /// </summary>
        public static readonly IPAddress HostAddress = Dns.GetHostAddresses(Dns.GetHostName())[0];
        private TcpClient m_client;
        private StreamReader m_reader;
        public string Welcome;

        public FtpTestClient(int nPort)
        {
            m_client = new TcpClient();
            m_client.Connect(HostAddress, nPort);
            // Reads time out after ten seconds, so a server that never answers fails the test
            // instead of hanging it.
            m_client.ReceiveTimeout = 10000;
            m_reader = new StreamReader(m_client.GetStream(), Encoding.UTF8);
            Welcome = Reply();
        }

        public string Reply()
        {
            // Returns null once the server has closed the connection, which the tests use to
            // detect a closed session.
            return m_reader.ReadLine();
        }

        public string Send(string strCommand)
        {
            Write(strCommand + "\r\n");
            return Reply();
        }

        /// <summary>Sends text as it is, with no line end.</summary>
        public void Write(string strText)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(strText);
            m_client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>Closes the sending half, as a client that goes away does.</summary>
        public void EndSending()
        {
            m_client.Client.Shutdown(SocketShutdown.Send);
        }

        public string Login(string strUser, string strPass)
        {
            Send("USER " + strUser);
            return Send("PASS " + strPass);
        }

        /// <summary>Runs a command over a data connection; returns what came back on it.</summary>
        public byte[] Transfer(string strCommand, bool bPassive, byte[] upload, out string strFinal)
        {
            Socket data;
            TcpListener active = null;
            if (bPassive)
            {
                string strReply = Send("PASV");
                // Takes the six numbers between the parentheses of the PASV reply. The last two
                // are the port's high and low bytes, so 8,52 gives 8*256+52 = 2100.
                string[] fields = strReply.Substring(strReply.IndexOf('(') + 1).TrimEnd(')').Split(',');
                data = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                data.Connect(HostAddress, int.Parse(fields[4]) * 256 + int.Parse(fields[5]));
            }
            else
            {
                // Port 0 lets the system pick a free port for the active data connection.
                active = new TcpListener(HostAddress, 0);
                active.Start();
                int nPort = ((IPEndPoint)active.LocalEndpoint).Port;
                // Announces the port as its high and low bytes, so 2100 becomes 8,52.
                Send("PORT " + HostAddress.ToString().Replace('.', ',') + "," + (nPort / 256) + "," + (nPort % 256));
                data = null;
            }
            string strStart = Send(strCommand);
            // Any reply but 150 means no data will flow. That reply is handed back as the final
            // one, and the result is null.
            if (!strStart.StartsWith("150"))
            {
                strFinal = strStart;
                return null;
            }
            if (active != null)
            {
                // The server's data connection is accepted only after 150. The listener is then
                // stopped, because it serves this one connection.
                data = active.AcceptSocket();
                active.Stop();
            }
            MemoryStream received = new MemoryStream();
            // The stream owns the socket, so disposing the stream closes the data connection.
            using (NetworkStream stream = new NetworkStream(data, true))
            {
                if (upload != null)
                {
                    stream.Write(upload, 0, upload.Length);
                    // Shutting down the sending half marks the end of the upload. CopyTo then
                    // reads until the server closes its side.
                    data.Shutdown(SocketShutdown.Send);
                }
                stream.CopyTo(received);
            }
            // The final reply comes on the control connection, after the data connection has
            // ended.
            strFinal = Reply();
            return received.ToArray();
        }

        public string List(string strCommand, bool bPassive)
        {
            string strFinal;
            byte[] listing = Transfer(strCommand, bPassive, null, out strFinal);
            // A listing must end with 226, and its bytes are decoded as UTF-8.
            Xunit.Assert.StartsWith("226", strFinal);
            return Encoding.UTF8.GetString(listing);
        }

        public void Dispose()
        {
            m_client.Close();
        }
    }
}
