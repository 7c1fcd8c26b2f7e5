/*
 * Runs one FTP control session over a connected TcpClient: it sends a greeting, allows up to three
 * USER/PASS login tries, then reads command lines in a loop and answers each with a numeric reply
 * until QUIT, an empty line or a lost connection. Commands that move data get a second socket from
 * GetClientConnection, which either accepts on the listener opened by PASV or connects to the
 * address given by PORT, so one of those must come before LIST, NLST, RETR or STOR. Session state
 * is the current directory (kept with '/' separators and turned into '\\' for the file system),
 * the transfer type, the passive flag and the authenticated account, whose home directory and
 * restriction flag limit every path check. The passive port counter is static and shared by all
 * sessions.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using DRADEVIO.CommonControl.Access;

namespace DRADEVIO
{
	public class FtpServerControl
	{
		/// <summary>
		/// First port tried by PASV; the shared counter restarts from here once it passes the
		/// highest valid port.
		/// </summary>
		private const int m_nFirstPassivePort = 3500;
		/// <summary>
		/// Shared by every session and moved on only with Interlocked calls, so two sessions never
		/// take the same number from one increment.
		/// </summary>
		private static int m_passivePort = m_nFirstPassivePort;
		/// <summary>
		/// Number of login tries StartProcessing allows before dropping the client.
		/// </summary>
		private const int m_nMaxCount = 3;
		private TcpClient m_client;
		/// <summary>
		/// The current directory keeps '/' separators and, after ChangeDirectory, a trailing '/'.
		/// </summary>
		private string m_clientIP, m_currentDirectory = "";
		private int m_clientPort;
		/// <summary>
		/// Set by TYPE; Binary and Image are both sent as raw bytes, Ascii is decoded and
		/// re-encoded as text.
		/// </summary>
		private FtpType m_type;
		private TcpListener m_passiveSocket;
		/// <summary>
		/// Selects how GetClientConnection opens the data socket: true after a PASV, false after a
		/// PORT.
		/// </summary>
		private bool m_passive;
		/// <summary>
		/// Stays null until login succeeds; ReadControl and WriteControl log per user only once it
		/// is set.
		/// </summary>
		private AccountManger m_clientAuthenticationToken;
		private LogOutput m_logOutput;
		private RegCommon m_regAccess;
		/// <summary>
		/// One event log writer for all sessions, writing to the Application log under the source
		/// FTPUtilityService.
		/// </summary>
		private static EventLog m_evtLog = new EventLog("Application", ".", "FTPUtilityService");
		/// <summary>
		/// Chunk size for uploads; downloads use their own larger buffers.
		/// </summary>
		private static int BUFFER_SIZE = 1024;

		/// <summary>
		/// Takes the already accepted control connection plus the logging and registry objects;
		/// nothing is read or sent until StartProcessing runs.
		/// </summary>
		public FtpServerControl(TcpClient client, LogOutput loggingAssembly, RegCommon regObj)
		{
			m_client = client;
			m_logOutput = loggingAssembly;
			m_regAccess = regObj;
		}

		~FtpServerControl()
		{
			Dispose();
		}

		/// <summary>
		/// Only drops the references held here; it closes no socket and is also reached from the
		/// finalizer.
		/// </summary>
		public virtual void Dispose()
		{
			m_client = null;
			m_logOutput = null;
			m_evtLog = null;
			m_regAccess = null;
		}

		/// <summary>
		/// Reads two control lines and returns true only when the first is USER with the configured
		/// name and the second is PASS accepted by AccountManger.Authenticate for a home directory
		/// that ChangeDirectory can enter. The argument is everything after the first space, so
		/// "USER name" gives "name"; with no space IndexOf gives -1 and the whole line is taken.
		/// The keyword is found anywhere in the upper-cased line, not only at its start.
		/// </summary>
		public bool UserLoginAndAuthentication()
		{
			//Read in commands from the client
			String username, password, response = ReadControl();

			// Check if it's a USER command
			if (response.ToUpper().IndexOf("USER") < 0)
			{
				WriteControl("530", "No Username, Login incorrect");
				return false;
			}

			// Get the username from the USER command
			username = response.Substring(response.IndexOf(" ") + 1, response.Length - response.IndexOf(" ") - 1);

			// The user name is compared with the registry value ignoring case, before any password
			// is asked for.
			if (username.ToUpper() != m_regAccess.GetUserName().ToUpper())
			{
				WriteControl("530", "Login incorrect");
				return false;
			}
			else
				WriteControl("331", "User " + username + " okay, need password.");

			//Read in commands from the client
			response = ReadControl();

			// Check if it's a PASS command
			if (response.ToUpper().IndexOf("PASS") < 0)
			{
				WriteControl("530", "No Password, Login incorrect");
				return false;
			}

			// Get the password from the PASS command
			password = response.Substring(response.IndexOf(" ") + 1, response.Length - response.IndexOf(" ") - 1);

			// Check against the Authentication manager
			m_clientAuthenticationToken = AccountManger.Authenticate(username, password, m_regAccess);

			//  Check if authetication failed
			if (m_clientAuthenticationToken == null)
			{
				// A null token from Authenticate is the failure signal; the later path checks read
				// its HomeDirectory and RestrictHomeDirectory.
				WriteControl("530", "Login incorrect");
				return false;
			}

			//  Change to the home directory as specified by the account manager
			if (!ChangeDirectory(m_clientAuthenticationToken.HomeDirectory))
			{
				WriteControl("530", "Unable to change to specified home directory");
				return false;
			}

			WriteControl("230", "Logged in.");
			return true;
		}

		/// <summary>
		/// Drives the whole session; it returns only after QuitAndKillThread, so the caller's
		/// thread is held for the life of the connection.
		/// </summary>
		public void StartProcessing()
		{
			//send welcome string
			String response;
			// The greeting carries the IP address taken from the registry, the same one PASV
			// listens on.
			String welcomeString = m_regAccess.GetIPAddress().ToString() +  " DradeVio FTP Server ready.";
			WriteControl("220", welcomeString);			
			int nCount = m_nMaxCount;
			//User Login and Authentication
			while (nCount > 0 && !UserLoginAndAuthentication())
			{
				nCount--;
				continue;
			}
			if (nCount <= 0)
			{
				QuitAndKillThread(false);
				return;
			}
            //Command Processing
			response = ReadControl();
			

			// A line that holds "QUIT" in any position, or an empty line (what ReadControl returns
			// when the connection ends), ends the loop.
			while (response.ToUpper().IndexOf("QUIT") < 0 && response.Length != 0)
			{
				//explode user command
				String command, e;

				// The verb is the text before the first space, upper-cased; the rest, including
				// further spaces, is the argument e, so "STOR my file.txt" gives the argument "my
				// file.txt". A line with no space, or one starting with a space, is taken whole as
				// the verb and e stays null.
				if (response.IndexOf(" ") > 0)
				{
					command = response.Substring(0, response.IndexOf(" ")).ToUpper();
					e = response.Substring(response.IndexOf(" ") + 1);
				}
				else
				{
					command = response.ToUpper();
					e = null;
				}
				//choose command type
				String portIP;
				switch (command)
				{
					case "PWD":
					case "XPWD":

						WriteControl("257", "\"" + m_currentDirectory + "\" is cwd.");
						break;

					case "NOOP":

						WriteControl("200", "NOOP okay.");
						break;

					#region ModeControl
					// The line must split into at least six comma-separated parts (four address
					// bytes and two port bytes); commas are then turned into dots so PortParseIP
					// and PortParsePort can count dots. The reply text shows the shared passive
					// counter, not the parsed client port.
					case "PORT":
						// Get the IP address from the PORT command
						portIP = response.Split(new char[] { ',' }).Length >= 6 ? response.Substring(response.IndexOf(" ") + 1, response.Length - response.IndexOf(" ") - 1) : null;
						if (portIP == null)
						{
							WriteControl("550", "Invalid arguments.");
							break;
						}
						portIP = portIP.Replace(',', '.');
						m_clientIP = PortParseIP(portIP);
						m_clientPort = PortParsePort(portIP);
						m_passive = false;
						WriteControl("200", "Port command okay. " + m_clientIP.ToString() + ":" + m_passivePort.ToString());
						break;
					// The letters are searched in the whole line, case-sensitively, from position
					// 1 on, so "TYPE A" gives Ascii and "TYPE I" gives Image; a line with none of
					// A, B or I, such as a lower-case one, falls back to Binary.
					case "TYPE":
						// Figure out what type of file type that needs to be changed
						if (response.IndexOf("A") > 0)
							m_type = FtpType.Ascii;
						else if (response.IndexOf("B") > 0)
							m_type = FtpType.Binary;
						else if (response.IndexOf("I") > 0)
							m_type = FtpType.Image;
						else
							m_type = FtpType.Binary;

						WriteControl("200", "Type set to " + GetDataType());
						break;

					// Backslashes are what the DirectoryInfo in ListDirectory gets; the 150 reply
					// comes from GetClientConnection and the 226 only after the data socket is
					// closed.
					case "LIST":
						try
						{
							ListDirectory(m_clientIP, m_clientPort, m_currentDirectory.Replace('/', '\\'));
							WriteControl("226", "Listing completed.");
						}
						catch (Exception ex)
						{
							// A data connection that can't be made or is lost ends this command, not the session
							m_logOutput.WriteDebugOutput(ex.Message);
							WriteControl("425", "Can't open data connection.");
						}
						break;

					// Same flow as LIST but only names are sent, one per line.
					case "NLST":
						try
						{
							ListDirectoryName(m_clientIP, m_clientPort, m_currentDirectory.Replace('/', '\\'));
							WriteControl("226", "Name list completed.");
						}
						catch (Exception ex)
						{
							m_logOutput.WriteDebugOutput(ex.Message);
							WriteControl("425", "Can't open data connection.");
						}
						break;
					// Each PASV opens a new listener on a fresh port and stops the one before, so
					// only the latest PASV stays open for this session.
					case "PASV":

						bool createdPassiveSocket = false;
						int nPassivePort = 0;
						// The listener of an earlier PASV is stopped, so that its port is not kept bound
						if (m_passiveSocket != null)
							m_passiveSocket.Stop();
						// The loop keeps taking the next number from the shared counter until a
						// listener starts or a failure other than a busy or refused port occurs.
						// Past IPEndPoint.MaxPort the counter is reset only if no other session
						// moved it meanwhile, and continue goes back to the loop test to draw
						// again.
						do
						{
							try
							{
								// The port this session takes is kept, as other sessions move the shared count on
								nPassivePort = Interlocked.Increment(ref m_passivePort);
								if (nPassivePort > IPEndPoint.MaxPort)
								{
									// Past the highest port number, the count starts again from the first one
									Interlocked.CompareExchange(ref m_passivePort, m_nFirstPassivePort, nPassivePort);
									continue;
								}
								m_passiveSocket = new TcpListener(m_regAccess.GetIPAddress(), nPassivePort);
								m_passive = true;
								m_passiveSocket.Start();
								createdPassiveSocket = true;
							}
							catch (Exception ex)
							{
								m_logOutput.WriteDebugOutput("Could not attach passive socket to port \"" + nPassivePort + "\n" + ex);
								{
									m_logOutput.WriteErrorOutput(m_clientAuthenticationToken.Username, "Could not attach passive socket to port \"" + nPassivePort);
									createdPassiveSocket = false;
									// Only a port that is taken or reserved is helped by the next number; any other failure ends the command
									SocketException sockEx = ex as SocketException;
									if (sockEx == null || (sockEx.SocketErrorCode != SocketError.AddressAlreadyInUse && sockEx.SocketErrorCode != SocketError.AccessDenied))
										break;
									// On a busy port one extra number is skipped on top of the
									// increment at the top of the loop.
									Interlocked.Increment(ref m_passivePort);
								}
							}
						} while (!createdPassiveSocket);
						// Without a listener the reply is 425, and m_passive may already be true
						// from the failed try.
						if (createdPassiveSocket)
							WriteControl("227", "Entering Passive Mode (" + GetPasvConnectionString(m_regAccess.GetIPAddress().ToString(), nPassivePort) + ")");
						else
							WriteControl("425", "Can't open passive connection.");
						break;

					#endregion
                        #region DirectoryControl
					// ChangeDirectoryCwd both checks and sets the new directory; on refusal
					// m_currentDirectory is left as it was.
					case "CWD":

						if (e == null)
							WriteControl("550", "No such directory");
						else if (ChangeDirectoryCwd(e))
							WriteControl("250", "\"" + m_currentDirectory + "\" is new cwd.");
						else
							WriteControl("550", "No such directory");

						break;

					// For "C:/ftp/sub/" the trimmed text is "C:/ftp/sub", its last '/' is at 6, so
					// "C:/ftp" is passed and ChangeDirectory stores "C:/ftp/". At a drive root
					// like "C:/" no '/' remains, Math.Max gives 0, and the empty string becomes
					// "/".
					case "CDUP":

						// The trailing "/" that ChangeDirectory leaves is passed over, so the last folder is cut off
						if (ChangeDirectory(m_currentDirectory.Substring(0, Math.Max(m_currentDirectory.TrimEnd('/').LastIndexOf("/"), 0))))
							WriteControl("250", "\"" + m_currentDirectory + "\" is new cwd.");
						else
							WriteControl("550", "No such directory");

						break;
                        #endregion

                        #region FileControl
					// A null argument throws inside RetrieveFile, is caught there and gives false,
					// so a bare RETR is answered 550.
					case "RETR":

						if (RetrieveFile(e, m_type))
							WriteControl("226", "Transfer completed.");
						else
							WriteControl("550", "No such file or directory");

						break;

					case "STOR":

						if (UploadFile(e, m_type))
							WriteControl("226", "Transfer completed.");
						else
							WriteControl("550", "No such directory");
						break;

					// The argument is joined to the current directory; DeleteFile refuses rooted
					// directory parts and checks names containing "..".
					case "DELE":

						if (DeleteFile(e))
							WriteControl("250", "Deleted.");
						else
							WriteControl("550", "No such file or directory");

						break;

					case "RMD":
					case "XRMD":

						if (DeleteDirectory(e))
							WriteControl("250", "Deleted.");
						else
							WriteControl("550", "No such file or directory");
						break;

					case "MKD":
					case "XMKD":
						// Any failure, whatever its cause, is answered with 521.
						if (CreateDirectory(e))
							WriteControl("257", "\"" + e + "\" directory created.");
						else
							WriteControl("521", "A file by that pathname already exists");
						break;
                        #endregion
                        #region ModeControl
					// Only stream mode and file structure are taken; the other letters defined for
					// these commands get 504 and anything else 550.
					case "MODE":

						if (e == "S")
							WriteControl("200", "The stream mode is specified.");
						else if (e == "B" || e == "C")
							WriteControl("504", "Command not implemeted for that parameter.");
						else
							WriteControl("550", "No such parameter.");
						break;

					case "STRU":

						if (e == "F")
							WriteControl("200", "The file structure is specified.");
						else if (e == "R" || e == "P")
							WriteControl("504", "Command not implemeted for that parameter.");
						else
							WriteControl("550", "No such parameter.");
						break;
                        #endregion
					default:
						//something is wrong, command not implemented
						WriteControl("502", command + " not implemented.");
						break;
				}

				//Refresh response string to continue command processing
				response = ReadControl();

				// Make sure the response string is not null
				if (response == null)
					response = "";

			}
			// Reached after QUIT or an empty line; the goodbye is sent before the sockets are
			// closed.
			QuitAndKillThread(true);
		}

		/// <summary>
		/// Closes the control socket only while its underlying Socket reports connected, then stops
		/// any passive listener. The Socket is read by reflection from the TcpClient's private
		/// field "m_ClientSocket"; if that field is not found, memberInfo is null and GetValue
		/// throws out of this method.
		/// </summary>
		private void QuitAndKillThread(bool writeGoodbye)
		{
			if (writeGoodbye)
				WriteControl("221", "Goodbye.");

			if (m_client != null)
			{
				// bail out if the socket is not connected at this time
				// this could happen if the client is dirty
                FieldInfo memberInfo = m_client.GetType().GetField("m_ClientSocket", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
				// get the base socket from TcpClient
				Socket socket = (Socket)memberInfo.GetValue(m_client);
				if (socket.Connected)
					m_client.Close();
			}
			try
			{
				if (m_passiveSocket != null)
					m_passiveSocket.Stop();
				m_logOutput.WriteLogOutput("Connection closed.");
			}
			catch (Exception ex)
			{
				// The catch covers only the listener stop and the log line; it closes the control
				// client again and logs with the account, which is null if login never finished.
				m_client.Close();
				m_logOutput.WriteDebugOutput(ex.Message);
				m_logOutput.WriteErrorOutput(m_clientAuthenticationToken.Username, "An exception occurred killing thread. Client Details=  Username: " + m_clientAuthenticationToken.Username + " Current Directory: " + m_currentDirectory);
			}
		}

		/// <summary>
		/// Creates a directory below the current one from a relative name; rooted names are
		/// refused, and names with ".." must pass AllowAccessToDirectory. The joined path
		/// "current/" + name has its slashes turned back to '\\' for Directory.CreateDirectory.
		/// </summary>
		private bool CreateDirectory(String directory)
		{
			// No directory name -- not allowed.
			if (directory == null)
				return false;

			// Change the slashes
			directory = directory.Replace("\\", "/");

			// Check if an absolute filename was supplied
			if (Path.IsPathRooted(directory))
				return false;

			// Check if it's trying to navigate up the tree
			if (directory.IndexOf("..") >= 0)
			{
				if (!AllowAccessToDirectory(directory))
					return false;
			}

			try
			{
				// Create the directory, return the status
				String FullDirectory = m_currentDirectory + "/" + directory;
				FullDirectory = FullDirectory.Replace("/", "\\");
				Directory.CreateDirectory(FullDirectory);
				return true;
			}
			catch (Exception ex)
			{
				m_logOutput.WriteDebugOutput(ex.Message);
				m_logOutput.WriteErrorOutput(m_clientAuthenticationToken.Username, "CreateDirectory failed on directory \"" + directory);
			}
			return false;
		}

		/// <summary>
		/// Same path rules as CreateDirectory; Directory.Delete is called without the recursive
		/// flag, so a directory that still holds entries throws, is logged and gives false.
		/// </summary>
		private bool DeleteDirectory(String directory)
		{
			// No directory name -- not allowed.
			if (directory == null)
				return false;

			// Change the slashes
			directory = directory.Replace("\\", "/");

			// Check if an absolute filename was supplied
			if (Path.IsPathRooted(directory))
				return false;

			// Check if it's trying to navigate up the tree
			if (directory.IndexOf("..") >= 0)
			{
				if (!AllowAccessToDirectory(directory))
					return false;
			}

			// Delete the directory, return the status
			try
			{
				String FullDirectory = m_currentDirectory + "/" + directory;
				FullDirectory = FullDirectory.Replace("/", "\\");
				Directory.Delete(FullDirectory);
				return true;
			}
			catch (Exception ex)
			{
				m_logOutput.WriteDebugOutput(ex.Message);
			}
			return false;
		}

		/// <summary>
		/// Only names holding '/' or ".." get checks: the part before the last '/' must not be
		/// rooted, and if ".." appears that part must pass AllowAccessToDirectory. For "..\\x.txt"
		/// the name becomes "../x.txt" and the checked part is "..".
		/// </summary>
		private bool DeleteFile(String file)
		{
			// No file name -- not allowed.
			if (file == null)
				return false;

			file = file.Replace('\\', '/');
			// Check if it's trying to navigate up the tree
			if (file.IndexOf("/") >= 0 || file.IndexOf("..") >= 0)
			{
				// A name with ".." and no "/" has no directory part
				if (Path.IsPathRooted(file.Substring(0, Math.Max(file.LastIndexOf("/"), 0))))
					return false;

				if (file.IndexOf("..") >= 0)
				{
					if (!AllowAccessToDirectory(file.Substring(0, Math.Max(file.LastIndexOf("/"), 0))))
						return false;
				}
			}
			// Delete the fle, return the status
			try
			{
				String FullFile = m_currentDirectory + "/" + file;
				FullFile = FullFile.Replace("/", "\\");
				File.Delete(FullFile);
				return true;
			}
			catch (Exception ex)
			{
				m_logOutput.WriteDebugOutput(ex.Message);
			}
			return false;
		}

		#region "DirectoryOperation"
		/// <summary>
		/// Receives a file over the data connection and writes it in place, truncating any existing
		/// file. A name with no '/' or one that is not rooted is joined to the current directory;
		/// otherwise its directory part is taken from the name. It must then pass both
		/// AllowAccessToDirectory and IsWithinHomeDirectory before any data socket is opened.
		/// </summary>
		private bool UploadFile(String file, FtpType fileType)
		{
			Socket clientConnection = null;

			// Null directory -- not allowed.
			if (file == null || file == "")
				return false;

			// Get the directory and see if we have access to it (a relative path is taken from the current directory)
			String directory;
			if (file.IndexOf("/") < 0 || !Path.IsPathRooted(file))
			{
				directory = m_currentDirectory + "/";
				file = directory + file;
			}
			else
				directory = file.Substring(0, file.LastIndexOf("/")) + "/";

			if (!AllowAccessToDirectory(directory))
				return false;

			// Change the slashes
			file = file.Replace("/", "\\");

			try
			{
				if (!IsWithinHomeDirectory(file))
					return false;

				// Get the client connection socket
				clientConnection = GetClientConnection();

				// Send the response to the client
				if (fileType == FtpType.Binary || fileType == FtpType.Image)
				{
					// Receive the file from the client via a binary stream
					FileStream fileStreamBinaryCon = new FileStream(file, FileMode.Create);
					BinaryWriter fileWriter = new BinaryWriter(fileStreamBinaryCon);
					try
					{
						byte[] data = new byte[BUFFER_SIZE];
						int receivedBytes;

						// Receive data
						while ((receivedBytes = clientConnection.Receive(data)) > 0)
						{
							fileWriter.Write(data, 0, receivedBytes);
						}
						
						//clean up
						fileWriter.Close();
						clientConnection.Shutdown(SocketShutdown.Both);
						clientConnection.Close();
						return true;
						
					}
					finally
					{
						fileStreamBinaryCon.Close();
					}
				}
				else
				{
					// Receive the file from the client via a ascii stream
					StreamWriter fileStreamWriter = new StreamWriter(file, false);
					try
					{
						byte[] data = new byte[BUFFER_SIZE];
						int receivedBytes;

						// Each chunk is decoded as ASCII and written through a StreamWriter, which
						// encodes the text with its own default encoding.
						while ((receivedBytes = clientConnection.Receive(data)) > 0)
							fileStreamWriter.Write(System.Text.Encoding.ASCII.GetChars(data, 0, receivedBytes));
						
						//clean up
						fileStreamWriter.Close();
						clientConnection.Shutdown(SocketShutdown.Both);
						clientConnection.Close();
						return true;
					}
					finally
					{
                        fileStreamWriter.Dispose();
					}
				}

			}
			catch (Exception ex)
			{
				// Any failure after the socket was opened shuts it down, logs the file name and
				// gives false, which StartProcessing answers with 550.
				if (clientConnection != null)
				{
					clientConnection.Shutdown(SocketShutdown.Both);
					clientConnection.Close();
				}
				m_logOutput.WriteDebugOutput("UploadFile failed on file \"" + file + "\n" + ex.Message);
				m_logOutput.WriteErrorOutput(m_clientAuthenticationToken.Username, "UploadFile failed on file \"" + file + "\"");
				return false;
			}
		}

		/// <summary>
		/// Sends an existing file over the data connection. A name whose directory part is rooted
		/// must pass AllowAccessToDirectory and is used as given; any other name is joined to the
		/// current directory with a '\\' only when that directory does not already end in '/', so
		/// "C:/ftp/" and "a.txt" give "C:\\ftp\\a.txt". The result must then pass
		/// IsWithinHomeDirectory and File.Exists; any exception, including a null name, gives
		/// false.
		/// </summary>
		private bool RetrieveFile(String file, FtpType fileType)
		{
            try
            {
                file = file.Replace('\\', '/');
                String Fullfile;
                if (file.IndexOf("/") >= 0)
                {
                    //Check if an  user requested file
                    if (Path.IsPathRooted(file.Substring(0, file.LastIndexOf("/"))))
                    {
                        if (!AllowAccessToDirectory(file.Substring(0, file.LastIndexOf("/"))))
                        {
                            m_logOutput.WriteDebugOutput("RetrieveFile IsPathRooted =true AllowAccessToDirectory = false");
                            return false;
                        }
                        else
                        {
                            Fullfile = file.Replace('/', '\\');
                        }
                    }
                    else
                    {
                        if (m_currentDirectory[m_currentDirectory.Length - 1] == '/')
                        {
                            Fullfile = m_currentDirectory.Replace('/', '\\') + file;
                        }
                        else
                        {
                            Fullfile = m_currentDirectory.Replace('/', '\\') + '\\' + file;
                        }
                    }
                }
                else
                {
                    if (m_currentDirectory[m_currentDirectory.Length - 1] == '/')
                    {
                        Fullfile = m_currentDirectory.Replace('/', '\\') + file;
                    }
                    else
                    {
                        Fullfile = m_currentDirectory.Replace('/', '\\') + '\\' + file;
                    }
                }

                if (!IsWithinHomeDirectory(Fullfile))
                {
                    m_logOutput.WriteDebugOutput("RetrieveFile IsWithinHomeDirectory = false");
                    return false;
                }
                
                if (File.Exists(Fullfile))
                {
                    Socket clientConnection = GetClientConnection();
                    // send the response to the client
                    if (fileType == FtpType.Binary || fileType == FtpType.Image)
                    {
                        // Reads at most 16384 bytes per pass into the 32768-byte buffer and sends
                        // exactly what was read.
                        BinaryReader binReader = new BinaryReader(new StreamReader(Fullfile).BaseStream);
                        byte[] data = new byte[32768];
                        int bytesSent;
                        while ((bytesSent = binReader.Read(data, 0, 16384)) > 0)
                        {
                            clientConnection.Send(data, bytesSent, SocketFlags.None);
                            m_logOutput.WriteDebugOutput(string.Format("RetrieveFile(FtpType.Image or Binary) socket.Send bytes = {0}", bytesSent));
                        }
                        binReader.Close();
                    }
                    else
                    {
                        // Text mode reads characters and sends the count just read from an ASCII
                        // encoding of the buffer.
                        StreamReader strReader = new StreamReader(Fullfile);
                        char[] data = new char[32768];
                        int bytesSent;
                        while ((bytesSent = strReader.Read(data, 0, 16384)) > 0)
                        {
                            clientConnection.Send(System.Text.Encoding.ASCII.GetBytes(data), bytesSent, SocketFlags.None);
                            m_logOutput.WriteDebugOutput(string.Format("RetrieveFile(FtpType.Ascii) socket.Send bytes = {0}", bytesSent));
                        }
                        strReader.Close();
                    }
                    // Closing the data socket is what tells the client the transfer ended; only
                    // then is 226 sent.
                    clientConnection.Shutdown(SocketShutdown.Both);
                    clientConnection.Close();
                    return true;
                }
                m_logOutput.WriteDebugOutput("RetrieveFile Exists = false");
                return false;
            }
            catch (Exception ex)
            {
                m_logOutput.WriteDebugOutput(ex.Message);
                return false;
            }
		}

		/// <summary>
		/// Resolves both paths with Path.GetFullPath, so ".." parts are collapsed before the check,
		/// and compares them ignoring case. The home directory always gets exactly one trailing
		/// separator, so with home "C:\\ftp" a path "C:\\ftp2\\a" is refused while "C:\\ftp\\a" is
		/// let through. Accounts without the restriction pass every path.
		/// </summary>
		private bool IsWithinHomeDirectory(String path)
		{
			if (!m_clientAuthenticationToken.RestrictHomeDirectory)
				return true;
			String home = Path.GetFullPath(m_clientAuthenticationToken.HomeDirectory.Replace('/', '\\')).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			String full = Path.GetFullPath(path.Replace('/', '\\'));
			return full.StartsWith(home, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A plain text check with no resolving of the path. It refuses invalid path characters and
		/// any ".." found at index 1 or later, so only a leading ".." gets past the second test.
		/// For restricted accounts the start of the text must equal the home directory ignoring
		/// case, which a relative name shorter than the home directory never does.
		/// </summary>
		private bool AllowAccessToDirectory(String directory)
		{
			//First: If a directory has invalid char don't let the user access it
			if (directory.IndexOfAny(Path.GetInvalidPathChars(), 0) >= 0)
				return false;

			//Second: If a directory doesn't start with the path don't let the user access it
			if (directory.LastIndexOf("..") >= 1)
				return false;

			String FullDirectory = directory;
			if (m_clientAuthenticationToken.RestrictHomeDirectory)
			{
				if (FullDirectory.Length < m_clientAuthenticationToken.HomeDirectory.Length)
					return false;
				String findDirPath = FullDirectory.Substring(0, m_clientAuthenticationToken.HomeDirectory.Length);
				// Make sure the full directory is contained in the home directory
				if (!findDirPath.ToUpper().Equals(m_clientAuthenticationToken.HomeDirectory.ToUpper()))
					return false;
			}

			return true;
		}
		#endregion
		#region"ChangeDirectory"
		/// <summary>
		/// Sets m_currentDirectory to an absolute directory that exists, always with a trailing
		/// '/'; an empty argument means "/". For restricted accounts the path, with exactly one
		/// trailing '/', must start with the home directory, compared case-sensitively here.
		/// </summary>
		private bool ChangeDirectory(String absoluteDirectory)
		{
			// Null directory means root directory
			if (absoluteDirectory.Length == 0)
				absoluteDirectory = "/";

			// Check if the user is trying to access a directory that is not a child of the user's home directory
			if (m_clientAuthenticationToken.RestrictHomeDirectory)
			{
				// The root folder is kept with a trailing "/", so the directory is compared with one too
				String checkDirectory = absoluteDirectory.TrimEnd('/') + "/";
				if (checkDirectory.Length < m_clientAuthenticationToken.HomeDirectory.Length)
					return false;
				String findDirPath = checkDirectory.Substring(0, m_clientAuthenticationToken.HomeDirectory.Length);
				if (findDirPath != m_clientAuthenticationToken.HomeDirectory)
					return false;
			}

			try
			{
				// Check if the directory name ends with a "/" otherwise add it
				if (absoluteDirectory.Substring(absoluteDirectory.Length - 1) != "/")
					absoluteDirectory += "/";

				// Change the directory to the absolute one
				DirectoryInfo VarDirectoryInfo = new DirectoryInfo(absoluteDirectory.Replace("/", "\\"));
				if (VarDirectoryInfo.Exists)
				{
					m_currentDirectory = absoluteDirectory;
					m_currentDirectory = m_currentDirectory.Replace('\\', '/');
					return true;
				}

				return false;
			}
			catch (Exception ex)
			{
				m_logOutput.WriteDebugOutput(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Turns a CWD argument into an absolute path and enters it if it exists. "/" goes to the
		/// home directory for restricted accounts and to "/" otherwise; a rooted path is used as
		/// given minus one trailing separator; a leading ".." goes up one level from the current
		/// directory, as CDUP does; anything else is appended to the current directory. A ".."
		/// found after index 0 is refused outright.
		/// </summary>
		private bool ChangeDirectoryCwd(String directory)
		{
			directory = directory.Replace('\\', '/');
			if (directory.LastIndexOf("..") >= 1)
				return false;

			String absoluteDirectory;
			if ((directory.Length == 1) && (directory[0] == '/'))
			{
				// User wants to go to home directory
				if (m_clientAuthenticationToken.RestrictHomeDirectory)
				{
					//Relative from account specific Directory
					absoluteDirectory = m_clientAuthenticationToken.HomeDirectory;
				}
				else
				{
					//relative from root directory
					absoluteDirectory = "/";
				}
			}
			else if (Path.IsPathRooted(directory))
			{
				// Get rid of the trailing / or \
				if ((directory[directory.Length - 1] == '/') || (directory[directory.Length - 1] == '\\'))
				{
					if (directory.Length > 1)
						directory = directory.Substring(0, directory.Length - 1);
				}

				// Absolute path -> relative directory
				absoluteDirectory = directory;
			}
			// check cd ..
			else if (directory.Length >= 2 && directory[0] == '.' && directory[1] == '.' && m_currentDirectory.Length > 1)
			{
				// Any text after the leading "..", as in "../other", is not used; only one level
				// is removed.
				absoluteDirectory = m_currentDirectory.Substring(0, Math.Max(m_currentDirectory.TrimEnd('/').LastIndexOf("/"), 0));
			}
			else // cd folderName for relative
			{
				// Relative path -> absolute path
				absoluteDirectory = m_currentDirectory;
				// With a current directory ending in '/', this yields a doubled "//", which the
				// step below folds into one.
				absoluteDirectory = absoluteDirectory + "/" + directory;
			}

			// Check if we're at the bottom
			if (absoluteDirectory.Length == 0)
				absoluteDirectory = "/";
			
			//Check if the user is trying to access a directory that is not a child of the user's home directory
			if (m_clientAuthenticationToken.RestrictHomeDirectory)
			{
				// The root folder is kept with a trailing "/", so the directory is compared with one too
				String checkDirectory = absoluteDirectory.TrimEnd('/') + "/";
				// Same home-directory prefix test as ChangeDirectory, run on the built path before
				// it is checked on disk.
				if (checkDirectory.Length < m_clientAuthenticationToken.HomeDirectory.Length)
					return false;
				String findDirPath = checkDirectory.Substring(0, m_clientAuthenticationToken.HomeDirectory.Length);
				if (!findDirPath.Equals(m_clientAuthenticationToken.HomeDirectory))
					return false;
			}
			try
			{
				//for double backslash inputed
				if (absoluteDirectory.IndexOf("//") >= 0)
				{
					absoluteDirectory = absoluteDirectory.Replace("//", "/");
				}

				// Change the directory to the absolute one
				DirectoryInfo VarDirectoryInfo = new DirectoryInfo(absoluteDirectory.Replace("/", "\\"));
				if (VarDirectoryInfo.Exists)
				{
					// Unlike ChangeDirectory, no trailing '/' is added here, which is why
					// RetrieveFile checks for one before joining.
					m_currentDirectory = absoluteDirectory;
					m_currentDirectory = m_currentDirectory.Replace('\\', '/');
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				m_logOutput.WriteDebugOutput(ex.Message);
				return false;
			}
		}
		#endregion
		#region "ListDirectory"
		/// <summary>
		/// Writes one line per subdirectory, then per file, in the style of a Unix long listing:
		/// fixed permission text chosen by the read-only attribute, fixed owner and group, size (0
		/// for folders), creation time as "MMM dd HH:mm", then the name. Lines end in CRLF and are
		/// encoded with Encoding.Default; the data socket is closed when done. The directory is
		/// read only after the data socket is open, so a missing directory throws with the socket
		/// still open.
		/// </summary>
		private void ListDirectory(String hostname, int port, String directory)
		{
			// Get all the things in the directory
			DirectoryInfo VarDirInfo = new DirectoryInfo(directory);

			Socket clientConnection = GetClientConnection();
			DirectoryInfo[] DirectoryInfoArray = VarDirInfo.GetDirectories();
			foreach (DirectoryInfo VarDirList in DirectoryInfoArray)
			{
				//Write Directory
				// get only the date and time
				String Date = VarDirList.CreationTime.ToString("MMM dd HH:mm");
				String Name = VarDirList.Name;
				//0 : directory Attribute ( readonly : dr-xr-xr-x  normal : drwxrwxrwx)
				String Prefix = "drwxrwxrwx 2 nobody nobody 0 ";
				if ((VarDirList.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					Prefix = "dr-xr-xr-x 2 nobody nobody 0 ";

				clientConnection.Send(System.Text.Encoding.Default.GetBytes(Prefix + Date + " " + Name + "\r\n"));
			}

			// Get the file information in the directory
			FileInfo[] FileInfoArray = VarDirInfo.GetFiles();
			foreach (FileInfo VarFileList in FileInfoArray)
			{
				// get only the date and time
				String Date = VarFileList.CreationTime.ToString("MMM dd HH:mm");
				String Size = VarFileList.Length.ToString();
				String Name = VarFileList.Name;
				
				//0 : directory Attribute ( readonly : -r-xr-xr-x  normal : -rwxrwxrwx)
				String Prefix = "-rwxrwxrwx 1 nobody nobody ";
				if ((VarFileList.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					Prefix = "-r-xr-xr-x 1 nobody nobody ";

				clientConnection.Send(System.Text.Encoding.Default.GetBytes(Prefix + Size + " " + Date + " " + Name + "\r\n"));
			}
			clientConnection.Shutdown(SocketShutdown.Both);
			clientConnection.Close();

		}

		// This is for the NList commands.  It lists all the files and the directory names, without extra formatting
		private void ListDirectoryName(String hostname, int port, String directory)
		{
			DirectoryInfo VarDirInfo = new DirectoryInfo(directory);
			Socket clientConnection = GetClientConnection();
			DirectoryInfo[] DirectoryInfoArray = VarDirInfo.GetDirectories();

			foreach (DirectoryInfo VarDirList in DirectoryInfoArray)
				clientConnection.Send(System.Text.Encoding.Default.GetBytes(VarDirList.Name + "\r\n"));

			FileInfo[] FileInfoArray = VarDirInfo.GetFiles();
			foreach (FileInfo VarFileList in FileInfoArray)
				clientConnection.Send(System.Text.Encoding.Default.GetBytes(VarFileList.Name + "\r\n"));
			clientConnection.Shutdown(SocketShutdown.Both);
			clientConnection.Close();
		}
		#endregion
		/// <summary>
		/// After PASV this blocks in AcceptSocket until the client connects, then sends 150. After
		/// PORT it sends 150 first and then connects to the parsed address and port; if no PORT
		/// came, m_clientIP is null and IPAddress.Parse throws, which each caller turns into a
		/// failure reply.
		/// </summary>
		private Socket GetClientConnection()
		{
			Socket clientConnection;
			if (m_passive)
			{
				// Accept the connection
				clientConnection = m_passiveSocket.AcceptSocket();
				WriteControl("150", "Data connection accepted.");
				return clientConnection;
			}
			else
			{
				// Open a connection
				WriteControl("150", "Opening data connection.");
				clientConnection = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				clientConnection.Connect(new IPEndPoint(IPAddress.Parse(m_clientIP), m_clientPort));
				return clientConnection;
			}
		}

		/// <summary>
		/// Builds the h1,h2,h3,h4,p1,p2 text of the 227 reply: dots become commas, then the port is
		/// split into its high and low bytes through a 16-digit binary string. For port 3501 the
		/// string is 0000110110101101, giving 13 and 173, and 13*256+173 = 3501.
		/// </summary>
		private String GetPasvConnectionString(String ip, int port)
		{
			// this function changes the ip into the proper format
			// it also changes the port into 2 parts
			String ret = ip.Replace('.', ',');
			ret += ",";
			String re = Convert.ToString(port, 2);
			int rel = re.Length;
			for (int i = 0; i < (16 - rel); i++)
			{
				re = "0" + re;
			}
			String last8 = re.Substring(re.Length - 8);
			String top = re.Substring(0, re.Length - 8);
			ret += Convert.ToInt32(top, 2).ToString() + ",";
			ret += Convert.ToInt32(last8, 2).ToString();

			return ret;
		}

		private String GetDataType()
		{
			if (m_type == FtpType.Ascii)
				return "ASCII";
			else if (m_type == FtpType.Binary)
				return "BINARY";
			else if (m_type == FtpType.Image)
				return "IMAGE";
			else
				return "BINARY";
		}
		#region "PortFunction"
		/// <summary>
		/// Returns the characters before the fourth dot, so for "h1.h2.h3.h4.p1.p2" it gives
		/// "h1.h2.h3.h4"; with fewer dots the whole string is returned.
		/// </summary>
		private String PortParseIP(String s)
		{
			// Take it apart piece by piece
			Int32 i;
			String ip = "";
			int nDotCount = 0;
			for (i = 0; i < s.Length; i++)
			{
				if (s[i] == '.')
					nDotCount++;
				if (nDotCount == 4)
					return ip;
				ip += s[i].ToString();
			}
			return ip;
		}

		/// <summary>
		/// Keeps everything from the fourth dot on, drops that dot and joins the two numbers as
		/// high and low byte. For "h1.h2.h3.h4.13.173" the kept text is "13.173", giving 00001101
		/// and 10101101, which is 3501. A missing or non-numeric part throws, and that exception is
		/// not caught in StartProcessing.
		/// </summary>
		private Int32 PortParsePort(String s)
		{
			// Take it apart piece by piece
			Int32 i;
			String ip = "";
			int nDotCount = 0;
			for (i = 0; i < s.Length; i++)
			{
				if (s[i] == '.')
					nDotCount++;
				if (nDotCount >= 4)
					ip += s[i].ToString();
			}
			ip = ip.Substring(1, ip.Length - 1);

			String top = Convert.ToString(Int32.Parse(ip.Substring(0, ip.IndexOf("."))), 2);
			Int32 topl = top.Length;
			for (i = 0; i < 8 - topl; i++)
			{
				top = "0" + top;
			}

			String bot = Convert.ToString(Int32.Parse(ip.Substring(ip.IndexOf(".") + 1, ip.Length - ip.IndexOf(".") - 1)), 2);
			Int32 botl = bot.Length;
			for (i = 0; i < 8 - botl; i++)
			{
				bot = "0" + bot;
			}

			String fin = top + bot;
			return Convert.ToInt32(fin, 2);
		}
		#endregion
		#region "ControlSection"
		/// <summary>
		/// Returns the next command line without its line ending and outer spaces, or "" when the
		/// connection closes or fails. Data is read in 64-byte pieces until a newline appears; only
		/// the text before the first newline is returned.
		/// </summary>
		private String ReadControl()
		{
			//Receive response from the client
			String response = "";
			byte[] cmdBytes = new byte[64];

			try
			{
				if (m_client.GetStream().CanRead)
				{
					int nReadBytes = m_client.GetStream().Read(cmdBytes, 0, cmdBytes.Length);
					if (nReadBytes >= 0)
					{
						// Only the bytes read are taken, so a command split over several reads is joined whole
						response = System.Text.Encoding.Default.GetString(cmdBytes, 0, nReadBytes);
						// A read of 0 means the client closed; the loop stops and, with no newline
						// seen, "" is returned so the caller ends the session.
						while (response.IndexOf('\n') < 0 && nReadBytes > 0)
						{
							cmdBytes = new byte[64];
							nReadBytes = m_client.GetStream().Read(cmdBytes, 0, cmdBytes.Length);
							response += System.Text.Encoding.Default.GetString(cmdBytes, 0, nReadBytes);
						}
						if (response.IndexOf('\n') < 0)
						{
							// The client closed (or NAT was dropped) before a whole line came, kill this thread and forget the client
							return "";
						}
						response = response.Substring(0, response.IndexOf("\n")).Trim();

						// Commands are logged per user only after login, so the USER and PASS
						// lines are never written here.
						if (m_logOutput != null && m_clientAuthenticationToken != null)
						{
							m_logOutput.WriteLogOutput(m_clientAuthenticationToken.Username, response);
						}
					}
				}
			}
			catch (ObjectDisposedException ex)
			{
				m_logOutput.WriteDebugOutput(ex.Message);
				// A disposed stream or an I/O failure closes the session here; the empty string
				// then ends the command loop as well.
				QuitAndKillThread(false);
				return "";
			}
			catch (IOException ex)
			{
				m_logOutput.WriteDebugOutput(ex.Message);
				QuitAndKillThread(false);
				return "";
			}
			catch (Exception ex)
			{
				m_logOutput.WriteDebugOutput(ex.Message);
				return "";
			}
			return response;
		}
		/// <summary>
		/// Sends one reply as code, space, text and CRLF with Encoding.Default. A disposed stream,
		/// an I/O error or a socket error is written to the event log and closes the session; any
		/// other error is only logged, and the caller goes on as if the reply was sent.
		/// </summary>
		private void WriteControl(String msgCode, String output)
		{
			//Generate a reply from the output
			try
			{
				if (m_logOutput != null && m_clientAuthenticationToken != null)
				{
					m_logOutput.WriteLogOutput(m_clientAuthenticationToken.Username, msgCode, output);
				}

				String reply = msgCode + " " + output + "\r\n";
				if (m_client.GetStream().CanWrite)
				{
					m_client.GetStream().Write(System.Text.Encoding.Default.GetBytes(reply), 0, System.Text.Encoding.Default.GetBytes(reply).Length);
				}
				else
				{
					m_logOutput.WriteErrorOutput(m_clientAuthenticationToken.Username, msgCode, "WriteControl unable to write the following message to the socket:\n" + reply);
				}
			}
			catch (ObjectDisposedException ex)
			{
				// we've lost the socket because the root thread shut it down due to a stop
				m_logOutput.WriteDebugOutput(ex.Message);
				WriteEventLog(FtpMessage.strExpObjDispose + ex, EventLogEntryType.Error);
				QuitAndKillThread(false);
			}
			catch (IOException ex)
			{
				// we've lost the socket because the root thread shut it down due to a stop
				m_logOutput.WriteDebugOutput(ex.Message);
				WriteEventLog(FtpMessage.strExpIO + ex, EventLogEntryType.Error);
				QuitAndKillThread(false);
			}
			catch (SocketException ex)
			{
				// client abruptly dropped connection
				m_logOutput.WriteDebugOutput(ex.Message);
				WriteEventLog(FtpMessage.strExpSocket + ex, EventLogEntryType.Error);
				QuitAndKillThread(false);
			}
			catch (Exception ex)
			{
				m_logOutput.WriteDebugOutput(ex.Message);
				WriteEventLog(FtpMessage.strExp + ex, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Static function to write an information type entry to the event log
		/// </summary>
		/// <param name="msg">Message</param>
		public static void WriteEventLog(String msg)
		{
			// Information is the default type for messages passed without one.
			WriteEventLog(msg, EventLogEntryType.Information);
		}

		/// <summary>
		/// Static function to write an entry of the given type to the event log
		/// </summary>
		/// <param name="msg">Message</param>
		/// <param name="type">Type of message</param>
		public static void WriteEventLog(String msg, EventLogEntryType type)
		{
			// Catch all exceptions since this is not really that vital
			try
			{
				// Any failure to write, such as a missing event source or a null writer, is
				// swallowed so logging never stops a session.
				m_evtLog.WriteEntry(msg, type);
			}
			catch
			{
				// do nothing with the exception
			}
		}
		#endregion
	}
}
