// Replaces the DVBLink client library's connection part (DataProvider, IDataProvider, ResultStatus,
// StatusCode). Wire format of this replacement: POST http://server:port/<command> with the request
// object as XML (XmlSerializer) in the body, HTTP basic credentials when a user is given; the reply
// is 200 with the result as XML (an empty body for none), or an error status with a short text.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace DVBLink.Mobile
{
    /// <summary>
    /// Receives what a <see cref="DataProvider"/> request brings back.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>A reply arrived: the result object of the command (null for a command with no result).</summary>
        void DataProcessing(string command, object result_data);
        /// <summary>The request failed.</summary>
        void ErrorProcessing(string command, ResultStatus error);
    }

    /// <summary>
    /// Outcome codes of a request.
    /// </summary>
    public enum StatusCode
    {
        /// <summary>Success.</summary>
        Ok,
        /// <summary>The request could not be made from its parameters, or the server refused them.</summary>
        InvalidParam,
        /// <summary>No connection to the server.</summary>
        ConnectionError,
        /// <summary>The server refused the credentials (HTTP 401).</summary>
        NotAuthorized,
        /// <summary>The server answered with another error status.</summary>
        ServerError,
        /// <summary>The reply could not be read.</summary>
        InvalidData
    }

    /// <summary>
    /// A status code with the exception that caused it, if any.
    /// </summary>
    public class ResultStatus
    {
        /// <summary>Makes a status.</summary>
        public ResultStatus(StatusCode status, Exception ex = null)
        {
            Status = status;
            this.ex = ex;
        }
        /// <summary>The code.</summary>
        public StatusCode Status { get; private set; }
        /// <summary>The cause, or null.</summary>
        public Exception ex { get; private set; }

        /// <summary>A plain status without exception.</summary>
        public static implicit operator ResultStatus(StatusCode code)
        {
            return new ResultStatus(code);
        }
        /// <summary>True when the status has this code.</summary>
        public static bool operator ==(ResultStatus a, StatusCode b)
        {
            return !ReferenceEquals(a, null) && a.Status == b;
        }
        /// <summary>True when the status has another code (or is null).</summary>
        public static bool operator !=(ResultStatus a, StatusCode b)
        {
            return !(a == b);
        }
        /// <summary>Equal to another status with the same code, or to that code.</summary>
        public override bool Equals(object obj)
        {
            if (obj is StatusCode)
            {
                return Status == (StatusCode)obj;
            }
            ResultStatus other = obj as ResultStatus;
            return other != null && other.Status == Status;
        }
        /// <summary>Hash of the code.</summary>
        public override int GetHashCode()
        {
            return Status.GetHashCode();
        }
        /// <summary>The code's name.</summary>
        public override string ToString()
        {
            return Status.ToString();
        }
    }

    /// <summary>
    /// Sends one command at a time to a DVBLink server and hands the reply to its handler.
    /// </summary>
    public class DataProvider
    {
        /// <summary>Channels: ChannelsRequest → Channels.</summary>
        public const string GET_CHANNELS_CMD = "get_channels";
        /// <summary>EPG of channels: EpgSearcher → ChannelsIdWithPrograms.</summary>
        public const string SEARCH_EPG_CMD = "search_epg";
        /// <summary>Schedules: SchedulesRequest → Schedules.</summary>
        public const string GET_SCHEDULES_CMD = "get_schedules";
        /// <summary>Recordings: RecordingsRequest → Recordings.</summary>
        public const string GET_RECORDINGS_CMD = "get_recordings";
        /// <summary>Recorded items: MediaObjectRequester → MediaObject.</summary>
        public const string GET_OBJECT_CMD = "get_object";
        /// <summary>Live stream: RequestStream → Streamer.</summary>
        public const string PLAY_CHANNEL_CMD = "play_channel";
        /// <summary>Stop a stream: StopStream → none.</summary>
        public const string STOP_CHANNEL_CMD = "stop_stream";
        /// <summary>Add a schedule: Schedule → none.</summary>
        public const string ADD_SCHEDULE_CMD = "add_schedule";
        /// <summary>Change recording settings: update_schedule → none.</summary>
        public const string UPDATE_SCHEDULE_CMD = "update_schedule";
        /// <summary>Remove a schedule: ScheduleRemover → none.</summary>
        public const string REMOVE_SCHEDULE_CMD = "remove_schedule";
        /// <summary>Remove a recording: RecordingRemover → none.</summary>
        public const string REMOVE_RECORDING_CMD = "remove_recording";
        /// <summary>Remove a recorded item: MediaObjectRemover → none.</summary>
        public const string REMOVE_OBJECT_CMD = "remove_object";

        private readonly string myServer;
        private readonly ushort myPort;
        private readonly string myUser;
        private readonly string myPassword;
        private readonly IDataProvider myHandler;
        private readonly object myLock = new object();
        private HttpWebRequest myRequest;
        private bool myCancelled;

        /// <summary>
        /// A provider for one server; user and password are sent as basic credentials when the
        /// user is not empty.
        /// </summary>
        public DataProvider(string server, ushort port, string user, string password, IDataProvider handler)
        {
            myServer = server;
            myPort = port;
            myUser = user;
            myPassword = password;
            myHandler = handler;
        }

        /// <summary>
        /// Starts the command and returns at once; the reply or the failure goes to the handler
        /// from a worker thread. Throws for an unknown command or a parameter that cannot be
        /// serialized.
        /// </summary>
        public void StartGetData(string command, object parameter)
        {
            Type resultType = _ResultType(command);
            string body = parameter == null ? string.Empty : Serialize(parameter);
            Uri uri = new Uri(string.Format("http://{0}:{1}/{2}", myServer, myPort, command));
            Thread worker = new Thread(() => _Run(command, uri, body, resultType));
            worker.IsBackground = true;
            worker.Name = "DataProvider " + command;
            worker.Start();
        }

        /// <summary>
        /// Ends the request under way; its handler hears nothing more.
        /// </summary>
        public void Cancel()
        {
            HttpWebRequest request;
            lock (myLock)
            {
                myCancelled = true;
                request = myRequest;
                myRequest = null;
            }
            if (request != null)
            {
                request.Abort();
            }
        }

        private void _Run(string command, Uri uri, string body, Type resultType)
        {
            object result = null;
            ResultStatus error = null;
            try
            {
                string reply = _Post(uri, body);
                if (resultType != null)
                {
                    if (string.IsNullOrEmpty(reply))
                    {
                        throw new InvalidDataException("empty reply to " + command);
                    }
                    try
                    {
                        result = new XmlSerializer(resultType).Deserialize(new StringReader(reply));
                    }
                    catch (InvalidOperationException ex)
                    {
                        throw new InvalidDataException("unreadable reply to " + command, ex);
                    }
                }
            }
            catch (InvalidDataException ex)
            {
                error = new ResultStatus(StatusCode.InvalidData, ex);
            }
            catch (WebException ex)
            {
                error = _ErrorOf(ex);
            }
            catch (Exception ex)
            {
                error = new ResultStatus(StatusCode.ConnectionError, ex);
            }
            lock (myLock)
            {
                myRequest = null;
                if (myCancelled)
                {
                    return;
                }
            }
            if (error == null)
            {
                myHandler.DataProcessing(command, result);
            }
            else
            {
                myHandler.ErrorProcessing(command, error);
            }
        }

        private string _Post(Uri uri, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.Proxy = null;
            request.KeepAlive = false;
            request.ServicePoint.Expect100Continue = false;
            request.ContentType = "text/xml; charset=utf-8";
            if (!string.IsNullOrEmpty(myUser))
            {
                string pair = myUser + ":" + (myPassword ?? string.Empty);
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pair));
            }
            lock (myLock)
            {
                if (myCancelled)
                {
                    throw new WebException("cancelled", WebExceptionStatus.RequestCanceled);
                }
                myRequest = request;
            }
            byte[] data = Encoding.UTF8.GetBytes(body);
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static ResultStatus _ErrorOf(WebException ex)
        {
            HttpWebResponse response = ex.Response as HttpWebResponse;
            if (response == null)
            {
                return new ResultStatus(StatusCode.ConnectionError, ex);
            }
            string text;
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            Exception cause = new Exception(string.Format("HTTP {0}: {1}", (int)response.StatusCode, text), ex);
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    return new ResultStatus(StatusCode.NotAuthorized, cause);
                case HttpStatusCode.BadRequest:
                    return new ResultStatus(StatusCode.InvalidParam, cause);
                default:
                    return new ResultStatus(StatusCode.ServerError, cause);
            }
        }

        /// <summary>
        /// The type of a command's result, null for a command that answers with nothing.
        /// </summary>
        private static Type _ResultType(string command)
        {
            switch (command)
            {
                case GET_CHANNELS_CMD: return typeof(Channels);
                case SEARCH_EPG_CMD: return typeof(ChannelsIdWithPrograms);
                case GET_SCHEDULES_CMD: return typeof(Schedules);
                case GET_RECORDINGS_CMD: return typeof(Recordings);
                case GET_OBJECT_CMD: return typeof(MediaObject);
                case PLAY_CHANNEL_CMD: return typeof(Streamer);
                case STOP_CHANNEL_CMD:
                case ADD_SCHEDULE_CMD:
                case UPDATE_SCHEDULE_CMD:
                case REMOVE_SCHEDULE_CMD:
                case REMOVE_RECORDING_CMD:
                case REMOVE_OBJECT_CMD:
                    return null;
                default:
                    throw new ArgumentException("unknown command: " + command, "command");
            }
        }

        /// <summary>
        /// The object as XML (XmlSerializer of its own type, no declaration); empty for null.
        /// </summary>
        public static string Serialize(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            XmlSerializerNamespaces names = new XmlSerializerNamespaces();
            names.Add(string.Empty, string.Empty);
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj, names);
            }
            return text.ToString();
        }

        /// <summary>
        /// Reads XML made by <see cref="Serialize"/>; default(T) for empty text. Throws
        /// InvalidOperationException for text that is not a T.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return default(T);
            }
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }
    }
}
