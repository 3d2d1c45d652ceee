using System.Collections.Generic;
using System.Linq;
using DVBLink.Mobile;
using System.Xml.Serialization;
using DVBLink_for_Outlook;
using Mobile = DVBLink.Mobile;
using Properties = DVBLink_for_Outlook.Properties;

namespace AddinImpl.Provider
{
    /// <summary>
    /// Encapsulates raw request parameters - used by Queue of requests.
    /// </summary>
    public class ServerParams
    {
        /// <summary>
        /// Copy contructor.
        /// </summary>
        /// <param name="srcParam">Source params.</param>
        public ServerParams(ServerParams srcParam)
        {
            Server = srcParam.Server;
            Port = srcParam.Port;
            UserName = srcParam.UserName;
            Password = srcParam.Password;
        }
        /// <summary>
        /// Initializing contructor.
        /// </summary>
        /// <param name="server">Server name.</param>
        /// <param name="port">Server port.</param>
        /// <param name="user_name">User name.</param>
        /// <param name="password">Password.</param>
        public ServerParams(string server, ushort port, string user_name, string password)
        {
            Server = server;
            Port = port;
            UserName = user_name;
            Password = password;
        }
        /// <summary>
        /// Server name.
        /// </summary>
        public string Server { get; set; }
        /// <summary>
        /// Server port.
        /// </summary>
        public ushort Port { get; set; }
        /// <summary>
        /// User name.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Password.
        /// </summary>
        public string Password { get; set; }
    }
    /// <summary>
    /// The dvblink request parameters. It contains user informations.
    /// </summary>
    public class DVBLinkParams
    {
        /// <summary>
        /// Initializing constructor.
        /// </summary>
        /// <param name="command">What should be executed.</param>
        /// <param name="commandParam">Rest of parameters.</param>
        /// <param name="param">base user info parameter.</param>
        public DVBLinkParams(string command, object commandParam, DVBLinkParams param)
        {
            Command = command;
            CommandParam = commandParam;
            // The server and credentials are copied from param, so each queued request keeps its
            // own settings even if the source is changed later. param must not be null.
            ServerParam = new ServerParams(param.ServerParam);
        }
        /// <summary>
        /// Default constructor - from repository settings.
        /// </summary>
        /// <param name="noSecurity">Skips readign user name and password.</param>
        public DVBLinkParams(bool noSecurity = false)
        {
            string user_name = string.Empty;
            string password = string.Empty;
            if (noSecurity == false)
            {
                var crypter = new License.SimpleCrypt();
                user_name = Properties.Settings.Default.UserName;
                password = crypter.Decrypt(Properties.Settings.Default.Password);
            }
            ServerParam = new ServerParams(Properties.Settings.Default.DVBLinkServer, Properties.Settings.Default.StreamingPort, user_name, password);
        }
        /// <summary>
        /// Initializing constructor.
        /// </summary>
        /// <param name="server">Server name.</param>
        /// <param name="port">Server port.</param>
        /// <param name="user_name">User name.</param>
        /// <param name="password">Password.</param>
        public DVBLinkParams(string server, ushort port, string user_name, string password)
        {
            ServerParam = new ServerParams(server, port, user_name, password);
        }
        /// <summary>
        /// The user params.
        /// </summary>
        public ServerParams ServerParam { get; private set; }
        /// <summary>
        /// The command to be executed.
        /// </summary>
        public string Command;
        /// <summary>
        /// The command associated data.
        /// </summary>
        public object CommandParam;
        /// <summary>
        /// The server name.
        /// </summary>
        public string Server { get { return ServerParam.Server; } }
        /// <summary>
        /// The dvblink server port.
        /// </summary>
        public ushort Port { get { return ServerParam.Port; } }
        /// <summary>
        /// Allocates data provider.
        /// </summary>
        /// <param name="provider">Associated IDataProvider.</param>
        /// <returns>Result instance.</returns>
        public Mobile.DataProvider AllocProvider(Mobile.IDataProvider provider)
        {
            return new Mobile.DataProvider(ServerParam.Server, ServerParam.Port, ServerParam.UserName, ServerParam.Password, provider);
        }
    }

    /// <summary>
    /// Encpsulates result of the dvblink request.
    /// </summary>
    public class DVBLinkResult
    {
        /// <summary>
        /// Initializing constructor.
        /// </summary>
        /// <param name="src">Request parameters.</param>
        /// <param name="resultData">Data received from the server.</param>
        /// <param name="code">Error code.</param>
        public DVBLinkResult(DVBLinkParams src, object resultData, Mobile.ResultStatus code)
        {
            SourceParams = src;
            ResultData = resultData;
            ErrorCode = code;
        }
        /// <summary>
        /// Result parameters.
        /// </summary>
        public DVBLinkParams SourceParams;
        /// <summary>
        /// Associated result data.
        /// </summary>
        public object ResultData { get; set; }
        /// <summary>
        /// Error code.
        /// </summary>
        public DVBLink.Mobile.ResultStatus ErrorCode { get; set; }
    }
}
