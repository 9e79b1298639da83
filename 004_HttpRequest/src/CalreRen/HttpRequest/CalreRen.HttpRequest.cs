/*
 * Wraps HttpClient in two COM-visible classes with chainable methods. The request class takes its
 * settings in steps: Open stores the method and URL, the setters keep headers, credentials and
 * queued files in fields, and then Send or SendMultipart blocks on the async HttpClient call. The
 * result goes into StatusCode, StatusText, ResponseText and a response-header dictionary. Most
 * chainable methods catch their own exceptions and pass them to HandleError, which records the
 * message instead of throwing. The SSE client starts a background task that reads a
 * text/event-stream response line by line and reports events, errors, opens and closes through an
 * ISseEventHandler. It retries failed attempts up to a set count, and Disconnect cancels them
 * through one shared CancellationTokenSource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CalreRen.HttpRequest
{
    /// <summary>
    /// AutoDual builds a dual COM interface from the public members, so COM clients can call them
    /// either early- or late-bound, and the ProgId is the name they create the object by. Each
    /// setter returns this, so calls can be chained.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("CalreRen.HttpRequest")]
    public class CalreRen_HttpRequest : IDisposable
    {
        // Constantes para estados de solicitud
        public const int READY_STATE_UNSET = 0;
        public const int READY_STATE_OPENED = 1;
        public const int READY_STATE_HEADERS_RECEIVED = 2;
        public const int READY_STATE_LOADING = 3;
        public const int READY_STATE_DONE = 4;

        // Propiedades de versión y compilación
        private string _cVersion;
        /// <summary>
        /// Set only in the constructor; GetVersion and GetLastBuild return these two values
        /// unchanged.
        /// </summary>
        private string _cLastBuild;

        /// <summary>
        /// Replaced by InitializeInstance on every Reset, and the old client is disposed first.
        /// Dispose sets the field to null, and after that any request method fails with a null
        /// reference that its catch passes to HandleError.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Open stores this in upper case. Send matches it against GET, POST, PUT and DELETE, while
        /// SendMultipart posts whatever its value is.
        /// </summary>
        protected string cMethod;
        protected string cUrl;
        protected bool bAsync;
        /// <summary>
        /// Request headers live here rather than on the HttpClient, and each send copies them onto
        /// DefaultRequestHeaders after clearing that collection. The default comparer is
        /// case-sensitive, so "Accept" and "accept" are kept as two separate entries.
        /// </summary>
        protected Dictionary<string, string> oHeaders = new Dictionary<string, string>();

        private string _responseText;
        public string ResponseText
        {
            get { return _responseText; }
            private set { _responseText = value; }
        }

        /// <summary>
        /// One entry per response header name, filled after each completed send and read by
        /// GetAllResponseHeaders. InitializeInstance clears it, and so does each send before it
        /// records a new response.
        /// </summary>
        Dictionary<string, string> oResponseHeaders = new Dictionary<string, string>();
        private int _statusCode;
        public int StatusCode
        {
            get { return _statusCode; }
            private set { _statusCode = value; }
        }


        /// <summary>
        /// Read-only alias of StatusCode that reads the same field.
        /// </summary>
        public int Status { get => _statusCode; }

        private string _statusText;
        public string StatusText
        {
            get { return _statusText; }
            private set { _statusText = value; }
        }

        /*
           (readyState): Estado de la Solicitud:

           0: Solicitud no inicializada (UNSET).
           1: Conexión establecida (OPENED).
           2: Encabezados recibidos (HEADERS_RECEIVED).
           3: Cargando datos de la respuesta (LOADING).
           4: Solicitud completada (DONE).
        */
        private int _readyState;
        public int ReadyState
        {
            get { return _readyState; }
            private set { _readyState = value; }
        }

        /// <summary>
        /// When false, HandleError shows a modal Windows Forms message box for each error. The
        /// constructor sets it to true.
        /// </summary>
        private bool _silentMode;
        public bool SilentMode
        {
            get => _silentMode;
            set => _silentMode = value;
        }

        /// <summary>
        /// Paths to upload, grouped by form field in the order they were added, so one field can
        /// hold several files. Contents are read only when SendMultipart runs.
        /// </summary>
        private Dictionary<string, List<string>> _pendingFiles;
        /// <summary>
        /// InitializeInstance copies this into each new HttpClient, and SendMultipart also uses it
        /// for its cancellation token. Send takes its own millisecond timeout instead.
        /// </summary>
        private TimeSpan _defaultTimeout;

        /// <summary>
        /// The defaults are set before InitializeInstance because that method copies
        /// _defaultTimeout into the new HttpClient. The ServicePointManager setting below is
        /// static, so it changes the protocol for the whole process and not just this instance.
        /// </summary>
        public CalreRen_HttpRequest()
        {
            _cVersion = "0.0.6";
            _cLastBuild = "2025.07.12 23:15";
            _defaultTimeout = TimeSpan.FromSeconds(30); // 30 segundos por defecto
            _silentMode = true;
            InitializeInstance();

            // Establecer protocolo de seguridad
            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Returns every request and response field to its empty state on a new HttpClient. It
        /// leaves _defaultTimeout and _silentMode alone, so values from SetTimeout and
        /// SetSilentMode survive a Reset.
        /// </summary>
        private void InitializeInstance()
        {
            // Limpiar la instancia anterior si existe
            if (_httpClient != null)
            {
                _httpClient.Dispose();
            }

            // A new client is needed because HttpClient rejects a Timeout change once it has sent
            // a request. The new client also starts with no default headers.
            _httpClient = new HttpClient();
            _httpClient.Timeout = _defaultTimeout;
            _readyState = READY_STATE_UNSET;
            cMethod = "";
            cUrl = "";
            bAsync = false;
            oHeaders.Clear();
            oResponseHeaders.Clear();

            // Inicializar el diccionario si no ha sido creado
            if (_pendingFiles == null)
            {
                _pendingFiles = new Dictionary<string, List<string>>();
            }
            else
            {
                _pendingFiles.Clear();
            }

            _responseText = "";
            _statusCode = 0;
            _statusText = "";
        }

        /// <summary>
        /// After Reset, the method and URL are empty again. Send then fails with an unsupported
        /// method error until Open is called.
        /// </summary>
        public CalreRen_HttpRequest Reset()
        {
            try
            {
                InitializeInstance();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            return this;
        }

        public CalreRen_HttpRequest SetSilentMode(bool silent)
        {
            _silentMode = silent;
            return this;
        }

        /// <summary>
        /// Sends nothing; it only records the method and URL, so "post" becomes "POST". Headers and
        /// queued files are kept. If either argument is empty, the earlier method and URL stay in
        /// place and HandleError sets ReadyState to DONE.
        /// </summary>
        public CalreRen_HttpRequest Open(string tcMethod, string tcUrl, bool tbAsync = false)
        {
            try
            {
                if (string.IsNullOrEmpty(tcMethod) || string.IsNullOrEmpty(tcUrl))
                {
                    throw new Exception("Método o URL no pueden estar vacíos");
                }

                cMethod = tcMethod.ToUpper();
                cUrl = tcUrl;
                bAsync = tbAsync;
                ReadyState = READY_STATE_OPENED;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            return this;
        }

        public CalreRen_HttpRequest SetRequestHeader(string tcHeader, string tcContent)
        {
            try
            {
                if (string.IsNullOrEmpty(tcHeader))
                {
                    throw new Exception("El nombre del encabezado no puede estar vacío");
                }

                // The indexer replaces any earlier value stored under the same name rather than
                // adding a second one.
                oHeaders[tcHeader] = tcContent;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            return this;
        }

        /// <summary>
        /// Stores Basic credentials as base64 of the UTF-8 bytes of "user:password"; for example,
        /// "u" and "p" give "Basic dTpw".
        /// </summary>
        public CalreRen_HttpRequest SetAuthentication(string userName, string password)
        {
            try
            {
                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                {
                    throw new Exception("Usuario y contraseña son requeridos");
                }

                string credentials = Convert.ToBase64String(
                    Encoding.UTF8.GetBytes($"{userName}:{password}")
                );
                // This uses the same Authorization key as WithBearer, so whichever call comes last
                // sets the header that is sent.
                return SetRequestHeader("Authorization", $"Basic {credentials}");
            }
            catch (Exception ex)
            {
                HandleError(ex);
                return this;
            }
        }

        /// <summary>
        /// Alias of SetAuthentication with the same checks and result.
        /// </summary>
        public CalreRen_HttpRequest WithBasic(string userName, string password)
        {
            return SetAuthentication(userName, password);
        }

        /// <summary>
        /// Sets Authorization to "Bearer " followed by the token, and replaces any Basic value
        /// stored earlier.
        /// </summary>
        public CalreRen_HttpRequest WithBearer(string token)
        {
            try
            {
                if (string.IsNullOrEmpty(token))
                    throw new ArgumentException("El token no puede ser nulo ni estar vacío");

                SetRequestHeader("Authorization", $"Bearer {token}");
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            return this;
        }

        /// <summary>
        /// Queues a path under a form field. Adding the same path twice sends that file twice.
        /// </summary>
        public CalreRen_HttpRequest AddFile(string fieldName, string filePath)
        {
            try
            {
                if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(filePath))
                {
                    throw new Exception("El nombre del campo y la ruta del archivo son requeridos");
                }

                // The file is checked only here. If it is removed before SendMultipart runs,
                // File.ReadAllBytes throws there and the error goes through HandleError.
                if (!File.Exists(filePath))
                {
                    throw new Exception($"Archivo no encontrado:{filePath}");
                }

                // Si no existe la lista para este campo, la creamos
                if (!_pendingFiles.ContainsKey(fieldName))
                {
                    _pendingFiles[fieldName] = new List<string>();
                }

                // Añadimos el archivo a la lista de su campo correspondiente
                _pendingFiles[fieldName].Add(filePath);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            return this;
        }

        public CalreRen_HttpRequest ClearFiles()
        {
            _pendingFiles.Clear();
            return this;
        }

        /// <summary>
        /// Counts the paths queued under one field; a field with nothing queued gives 0.
        /// </summary>
        public int GetFileCount(string fieldName)
        {
            return _pendingFiles.ContainsKey(fieldName)
                ? _pendingFiles[fieldName].Count
                : 0;
        }

        /// <summary>
        /// Drops the whole list for the field. An unknown name changes nothing, because
        /// Dictionary.Remove just returns false.
        /// </summary>
        public CalreRen_HttpRequest RemoveFiles(string fieldName)
        {
            _pendingFiles.Remove(fieldName);
            return this;
        }

        /// <summary>
        /// Always POSTs to the URL given to Open, sending one multipart part per queued file, named
        /// by its field and carrying the file's name. It does not check ReadyState.
        /// </summary>
        public CalreRen_HttpRequest SendMultipart()
        {
            try
            {
                // With nothing queued, it fails before any request is built.
                if (_pendingFiles.Count == 0)
                {
                    throw new Exception("No hay archivos para enviar");
                }

                // Crear el contenido multipart
                using (var formContent = new MultipartFormDataContent())
                {
                    // Añadir todos los campos y sus archivos correspondientes
                    foreach (var fieldEntry in _pendingFiles)
                    {
                        string fieldName = fieldEntry.Key;
                        List<string> filePaths = fieldEntry.Value;

                        // Procesar cada archivo para este campo
                        foreach (string filePath in filePaths)
                        {
                            // Reads the whole file into memory before the request starts.
                            var content = new ByteArrayContent(File.ReadAllBytes(filePath));
                            string filename = Path.GetFileName(filePath);

                            // Detectar el tipo MIME del archivo
                            string mimeType = "application/octet-stream"; // Valor por defecto
                            // The extension is lower-cased, so "report.PDF" maps to
                            // application/pdf. Unknown extensions, and names with none, keep
                            // application/octet-stream.
                            switch (Path.GetExtension(filename).ToLower())
                            {
                                case ".csv": mimeType = "text/csv"; break;
                                case ".txt": mimeType = "text/plain"; break;
                                case ".json": mimeType = "application/json"; break;
                                case ".xml": mimeType = "application/xml"; break;
                                case ".pdf": mimeType = "application/pdf"; break;
                                case ".doc":
                                case ".docx":
                                    mimeType = "application/msword";
                                    break;
                                case ".xls":
                                case ".xlsx":
                                    mimeType = "application/vnd.ms-excel";
                                    break;
                            }

                            content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
                            formContent.Add(content, fieldName, filename);
                        }
                    }

                    // Cambiar el estado a enviando
                    ReadyState = READY_STATE_HEADERS_RECEIVED;

                    // Crear token de cancelación con timeout
                    using (var cts = new CancellationTokenSource(_httpClient.Timeout))
                    {
                        // ReadyState moves to 2 and then 3 before the request goes out, so it
                        // tracks progress through this method rather than events from the server.
                        // Clearing first keeps headers from an earlier send from piling up.
                        _httpClient.DefaultRequestHeaders.Clear();

                        // Añadir encabezados guardados
                        foreach (var header in oHeaders)
                        {
                            _httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                        }

                        // Cambiar el estado a cargando
                        ReadyState = READY_STATE_LOADING;

                        // Blocks the calling thread until the response arrives. The client Timeout
                        // and the token carry the same value, and either one running out throws
                        // into HandleError, which leaves StatusCode at 0.
                        var response = _httpClient.PostAsync(cUrl, formContent, cts.Token)
                            .GetAwaiter()
                            .GetResult();

                        // A 4xx or 5xx status is recorded like any other result; only exceptions
                        // reach HandleError.
                        StatusCode = (int)response.StatusCode;
                        StatusText = response.ReasonPhrase;
                        ResponseText = response.Content.ReadAsStringAsync()
                            .GetAwaiter()
                            .GetResult();

                        oResponseHeaders.Clear();
                        foreach (var header in response.Headers)
                        {
                            // Multiple values are joined, so a header with values "a" and "b" is
                            // stored as "a, b".
                            oResponseHeaders.Add(header.Key, string.Join(", ", header.Value));
                        }

                        if (response.Content.Headers != null)
                        {
                            foreach (var header in response.Content.Headers)
                            {
                                oResponseHeaders.Add(header.Key, string.Join(", ", header.Value));
                            }
                        }

                        // DONE is set only after the body and headers have been read. The queue is
                        // cleared only here, so after a failure the same files stay queued for
                        // another try.
                        ReadyState = READY_STATE_DONE;

                        // Limpiar los archivos después de enviar exitosamente
                        ClearFiles();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            return this;
        }

        /// <summary>
        /// timeout is in milliseconds and sets a token that runs alongside HttpClient.Timeout, so
        /// whichever is shorter ends the request. Without a prior Open, cMethod is empty and the
        /// switch below throws.
        /// </summary>
        public CalreRen_HttpRequest Send(string tcBody = "", int timeout = 30000)
        {
            try
            {
                ReadyState = READY_STATE_HEADERS_RECEIVED;

                // Crear token de cancelación con timeout
                using (var cts = new CancellationTokenSource(timeout))
                {
                    string bodyType = "";
                    _httpClient.DefaultRequestHeaders.Clear();

                    // Añadir encabezados guardados
                    foreach (var header in oHeaders)
                    {
                        // Content-Type is pulled out to pick the body type rather than sent as a
                        // header. Matching is by substring on the lower-cased name, and only the
                        // media type counts, so "application/json; charset=utf-8" picks JSON.
                        if (header.Key.ToLower().Contains("content-type"))
                        {
                            bodyType = header.Value.Split(';')[0].Trim().ToLower();
                            continue;
                        }
                        _httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                    }

                    System.Net.Http.HttpContent content = null;
                    // An empty or whitespace-only body leaves content null, so POST and PUT then
                    // go out with no body. GET and DELETE never send a body.
                    if (!string.IsNullOrWhiteSpace(tcBody))
                    {
                        switch (bodyType)
                        {
                            case "text/plain":
                                content = new StringContent(tcBody, Encoding.UTF8, bodyType);
                                break;
                            case "application/xml":
                                content = new StringContent(tcBody, Encoding.UTF8, bodyType);
                                break;
                            case "application/json":
                                content = new StringContent(tcBody, Encoding.UTF8, bodyType);
                                break;
                            case "application/octet-stream":
                                // For octet-stream, tcBody is read as a file path; if the file
                                // does not exist, nothing is sent and the error is reported.
                                if (File.Exists(tcBody))
                                {
                                    // Reads the whole file into memory and labels it
                                    // application/octet-stream.
                                    content = new ByteArrayContent(File.ReadAllBytes(tcBody));
                                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                                }
                                else
                                {
                                    throw new Exception($"Archivo no encontrado:{tcBody}");
                                }
                                break;
                            default:
                                // With no Content-Type the body goes as text/plain; any other type as given.
                                content = new StringContent(tcBody, Encoding.UTF8, bodyType == "" ? "text/plain" : bodyType);
                                break;
                        }
                    }

                    // Cambiar el estado a cargando
                    ReadyState = READY_STATE_LOADING;

                    System.Net.Http.HttpResponseMessage response;
                    // Only these four methods are handled. A method such as "PATCH" passes Open
                    // but fails here, after ReadyState has already reached LOADING.
                    switch (cMethod)
                    {
                        case "GET":
                            response = _httpClient.GetAsync(cUrl, cts.Token).GetAwaiter().GetResult();
                            break;
                        case "POST":
                            // content may be null here when no body was given.
                            response = _httpClient.PostAsync(cUrl, content, cts.Token).GetAwaiter().GetResult();
                            break;
                        case "PUT":
                            response = _httpClient.PutAsync(cUrl, content, cts.Token).GetAwaiter().GetResult();
                            break;
                        case "DELETE":
                            response = _httpClient.DeleteAsync(cUrl, cts.Token).GetAwaiter().GetResult();
                            break;
                        default:
                            throw new Exception("Método HTTP no soportado: " + cMethod);
                    }

                    // Any HTTP status is stored as a normal result. Only exceptions, such as
                    // timeouts or connection failures, go to HandleError.
                    StatusCode = (int)response.StatusCode;
                    StatusText = response.ReasonPhrase;
                    ResponseText = response.Content.ReadAsStringAsync()
                        .GetAwaiter()
                        .GetResult();

                    oResponseHeaders.Clear();
                    // These are the same merging rules as in SendMultipart: message headers first,
                    // then content headers, with values joined by ", ".
                    foreach (var header in response.Headers)
                    {
                        oResponseHeaders.Add(header.Key, string.Join(", ", header.Value));
                    }

                    if (response.Content.Headers != null)
                    {
                        foreach (var header in response.Content.Headers)
                        {
                            oResponseHeaders.Add(header.Key, string.Join(", ", header.Value));
                        }
                    }

                    ReadyState = READY_STATE_DONE;
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }

            return this;
        }

        /// <summary>
        /// Sets StatusCode to 0 and puts the message in StatusText, so callers can spot a failure
        /// by a status of 0. ResponseText and the response headers from an earlier send are left as
        /// they were.
        /// </summary>
        private void HandleError(Exception loEx)
        {
            StatusCode = 0;
            StatusText = loEx.Message;
            ReadyState = READY_STATE_DONE;

            if (!_silentMode)
            {
                // MessageBox.Show is modal, so the calling method does not return until the user
                // closes the box.
                MessageBox.Show(
                    loEx.Message,
                    "HttpRequest",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Gives one "Name: value" string per stored header, in dictionary order. Before any
        /// response arrives, it returns an empty array.
        /// </summary>
        public string[] GetAllResponseHeaders()
        {
            var headers = new List<string>();
            foreach (var header in oResponseHeaders)
            {
                headers.Add($"{header.Key}: {header.Value}");
            }
            return headers.ToArray();
        }

        public string GetVersion()
        {
            return _cVersion;
        }

        public string GetLastBuild()
        {
            return _cLastBuild;
        }

        /// <summary>
        /// Takes seconds and updates the live client; Reset keeps the new value. HttpClient rejects
        /// a Timeout change after its first request: that goes through HandleError, and the new
        /// value takes effect at the next Reset.
        /// </summary>
        public CalreRen_HttpRequest SetTimeout(int seconds)
        {
            try
            {
                // _defaultTimeout is assigned first, so it keeps the new value even when the live
                // client rejects the next line.
                _defaultTimeout = TimeSpan.FromSeconds(seconds);
                _httpClient.Timeout = _defaultTimeout;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            return this;
        }

        /// <summary>
        /// Setting the field to null makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_httpClient != null)
            {
                _httpClient.Dispose();
                _httpClient = null;
            }
        }

    }

    /// <summary>
    /// IDispatch lets COM scripting clients pass in a plain object as the handler. Calls made from
    /// the background connection task run on a thread-pool thread, not on the thread that called
    /// Connect.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("b1677ee0-6217-4d39-850f-34c52d8b3d38")]
    public interface ISseEventHandler
    {
        /// <summary>
        /// eventName is "message" unless the event carried an event: line.
        /// </summary>
        void OnMessage(string eventName, string data);
        void OnError(string errorMessage);
        void OnOpen();
        void OnClose();
    }

    /// <summary>
    /// Keeps one streaming GET open at a time on a long-lived HttpClient. Connect hands the work to
    /// StartEventSourceConnection, and that method starts itself again after a failure, up to the
    /// retry limit.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("CalreRen.SseClient")]
    public class CalreRen_SseClient : IDisposable
    {
        /// <summary>
        /// Shared by every attempt, so headers added through SetRequestHeader, WithBearer and
        /// WithBasic are sent on reconnects as well.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Created by each Connect. Its token is copied into the background task and all of its
        /// reconnects, and Disconnect cancels it, disposes it and sets it to null.
        /// </summary>
        private CancellationTokenSource _cancellationSource;
        private bool _isConnected;
        /// <summary>
        /// Updated from the id: field of each delivered event and sent as Last-Event-ID on later
        /// attempts, as the SSE format provides.
        /// </summary>
        private string _lastEventId;
        /// <summary>
        /// Milliseconds to wait before a reconnect. It starts at 3000 and a retry: field replaces
        /// it.
        /// </summary>
        private int _reconnectTime;
        private string _url;
        private ISseEventHandler _eventHandler;
        /// <summary>
        /// A successful open resets _currentRetries to 0. After _maxRetries failures in a row, the
        /// client stops trying.
        /// </summary>
        private int _maxRetries = 3;
        private int _currentRetries = 0;

        // Constantes para estados de conexión
        public const int SSE_STATE_CLOSED = 0;
        public const int SSE_STATE_CONNECTING = 1;
        public const int SSE_STATE_OPEN = 2;

        // Propiedad para estado de conexión
        private int _connectionState;
        public int ConnectionState
        {
            get { return _connectionState; }
            private set { _connectionState = value; }
        }

        public CalreRen_SseClient()
        {
            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromMinutes(30);
            _isConnected = false;
            _lastEventId = "";
            _reconnectTime = 3000; // 3 segundos por defecto
            _connectionState = SSE_STATE_CLOSED;
        }

        /// <summary>
        /// Returns true as soon as the task has started, not once the connection is up. The outcome
        /// comes later through OnOpen or OnError.
        /// </summary>
        public bool Connect(string url, ISseEventHandler eventHandler)
        {
            try
            {
                // Cancels an earlier connection, also one still pending or waiting to reconnect.
                if (_cancellationSource != null)
                {
                    Disconnect();
                }

                if (eventHandler == null)
                {
                    throw new Exception("El manejador de eventos no puede ser nulo");
                }

                // The state is CONNECTING before the task starts, so an early Disconnect still
                // raises OnClose.
                _url = url;
                _eventHandler = eventHandler;
                _connectionState = SSE_STATE_CONNECTING;
                _cancellationSource = new CancellationTokenSource();

                // Iniciar la conexión SSE en un hilo separado usando Task
                var cancellationToken = _cancellationSource.Token;
                // Started without waiting on it. The task keeps its own copy of the token, so
                // replacing or clearing _cancellationSource does not affect it.
                Task.Run(() => StartEventSourceConnection(cancellationToken));

                return true;
            }
            catch (Exception ex)
            {
                if (_eventHandler != null)
                {
                    _eventHandler.OnError($"Error al conectar: {ex.Message}");
                }
                _connectionState = SSE_STATE_CLOSED;
                return false;
            }
        }

        public void Disconnect()
        {
            try
            {
                // Also cancels a first attempt or a reconnect wait still pending. OnClose is raised
                // only if the connection had not already been reported closed.
                if (_cancellationSource != null)
                {
                    bool yaCerrada = _connectionState == SSE_STATE_CLOSED;
                    // Cancel runs before Dispose so that a pending SendAsync or reconnect wait
                    // sees the cancellation.
                    _cancellationSource.Cancel();
                    _cancellationSource.Dispose();
                    _cancellationSource = null;
                    _isConnected = false;
                    _connectionState = SSE_STATE_CLOSED;

                    if (_eventHandler != null && !yaCerrada)
                    {
                        _eventHandler.OnClose();
                    }
                }
            }
            catch (Exception ex)
            {
                if (_eventHandler != null)
                {
                    _eventHandler.OnError($"Error al desconectar: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// TryAddWithoutValidation skips format checks and adds to any existing value instead of
        /// replacing it, so the same name set twice sends both values. Changes take effect from the
        /// next attempt.
        /// </summary>
        public CalreRen_SseClient SetRequestHeader(string name, string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(name))
                {
                    _httpClient.DefaultRequestHeaders.TryAddWithoutValidation(name, value);
                }
            }
            catch (Exception ex)
            {
                if (_eventHandler != null)
                {
                    _eventHandler.OnError($"Error al establecer header: {ex.Message}");
                }
            }
            return this;
        }

        /// <summary>
        /// Replaces the Authorization header outright, including a Basic one set by WithBasic.
        /// </summary>
        public CalreRen_SseClient WithBearer(string token)
        {
            try
            {
                if (!string.IsNullOrEmpty(token))
                {
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                }
            }
            catch (Exception ex)
            {
                if (_eventHandler != null)
                {
                    _eventHandler.OnError($"Error al establecer token: {ex.Message}");
                }
            }
            return this;
        }

        public CalreRen_SseClient WithBasic(string userName, string password)
        {
            try
            {
                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{userName}:{password}"));
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", credentials);
                }
            }
            catch (Exception ex)
            {
                if (_eventHandler != null)
                {
                    _eventHandler.OnError($"Error al establecer autenticación básica: {ex.Message}");
                }
            }
            return this;
        }

        /// <summary>
        /// Runs one connection attempt; a reconnect starts a new call. Because the method is async
        /// void, nobody can await it, so every exception has to be handled inside.
        /// </summary>
        private async void StartEventSourceConnection(CancellationToken cancellationToken)
        {
            try
            {
                // A new request is built on each attempt because an HttpRequestMessage can be sent
                // only once.
                var request = new HttpRequestMessage(HttpMethod.Get, _url);
                request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/event-stream"));
                request.Headers.Add("Cache-Control", "no-cache");

                // Si tenemos un ID de último evento, lo incluimos
                if (!string.IsNullOrEmpty(_lastEventId))
                {
                    request.Headers.Add("Last-Event-ID", _lastEventId);
                }

                // ResponseHeadersRead returns as soon as the headers arrive, so the endless body
                // can be read as a stream instead of being buffered in full.
                using (var response = await _httpClient.SendAsync(
                    request,
                    HttpCompletionOption.ResponseHeadersRead,
                    cancellationToken))
                {
                    // A status outside the success range counts as a failed attempt and takes the
                    // retry path below.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"Error en la respuesta HTTP: {response.StatusCode}");
                    }

                    // The counter resets only after a success status, so only failures in a row
                    // count toward the limit.
                    _currentRetries = 0;
                    _isConnected = true;
                    _connectionState = SSE_STATE_OPEN;

                    if (_eventHandler != null)
                    {
                        _eventHandler.OnOpen();
                    }

                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    {
                        string eventName = "message";
                        string data = "";
                        string eventId = "";

                        // Cancellation is checked only between lines.
                        while (!reader.EndOfStream && !cancellationToken.IsCancellationRequested)
                        {
                            string line = await reader.ReadLineAsync();

                            // Líneas vacías indican el fin de un evento
                            if (string.IsNullOrEmpty(line))
                            {
                                if (!string.IsNullOrEmpty(data))
                                {
                                    // Procesamos el evento completo
                                    if (!string.IsNullOrEmpty(eventId))
                                    {
                                        _lastEventId = eventId;
                                    }

                                    if (_eventHandler != null)
                                    {
                                        _eventHandler.OnMessage(eventName, data);
                                    }

                                    // Limpiamos para el siguiente evento
                                    eventName = "message";
                                    data = "";
                                    eventId = "";
                                }
                                continue;
                            }

                            // Procesamos la línea
                            if (line.StartsWith("event:"))
                            {
                                // Substring(6) removes "event:", and Trim removes the optional
                                // space, so "event: update" gives "update". Comment lines starting
                                // with ":" and unknown fields match no branch and are skipped.
                                eventName = line.Substring(6).Trim();
                            }
                            else if (line.StartsWith("data:"))
                            {
                                if (string.IsNullOrEmpty(data))
                                {
                                    // Trim also strips trailing spaces, so "data:  x " gives "x".
                                    data = line.Substring(5).Trim();
                                }
                                else
                                {
                                    // Joins lines with a newline; for example, "data: a" and
                                    // "data: b" give "a", newline, "b".
                                    data += "\n" + line.Substring(5).Trim();
                                }
                            }
                            else if (line.StartsWith("id:"))
                            {
                                eventId = line.Substring(3).Trim();
                            }
                            else if (line.StartsWith("retry:"))
                            {
                                int retryMs;
                                // "retry: 5000" sets a 5000 ms wait. A value that does not parse
                                // leaves the old delay in place.
                                if (int.TryParse(line.Substring(6).Trim(), out retryMs))
                                {
                                    _reconnectTime = retryMs;
                                }
                            }
                        }

                        // The server closed the stream: the connection ends, without reconnecting.
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            _isConnected = false;
                            _connectionState = SSE_STATE_CLOSED;

                            if (_eventHandler != null)
                            {
                                _eventHandler.OnClose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                // Reached when an attempt fails without being cancelled, whether before or after
                // it opened.
                _isConnected = false;
                _connectionState = SSE_STATE_CLOSED;

                if (_eventHandler != null)
                {
                    _eventHandler.OnError($"Error en la conexión: {ex.Message}");
                }

                // Intentar reconexión tras una espera
                if (_currentRetries < _maxRetries)
                {
                    _currentRetries++;
                    // CancellationToken.None keeps the delay from throwing inside this catch
                    // block. A Disconnect during the wait is caught by the check right after it.
                    await Task.Delay(_reconnectTime, CancellationToken.None); // Espera antes de reconectar

                    if (!cancellationToken.IsCancellationRequested)
                    {
                        // With _maxRetries at 3, the first attempt and three reconnects can each
                        // fail, and the fourth failure ends the connection.
                        Task.Run(() => StartEventSourceConnection(cancellationToken));
                    }
                }
                else
                {
                    // By this point the state is already CLOSED, so Disconnect only releases the
                    // token source and OnClose is raised only once, by the call below. It goes
                    // first so that a Connect made from OnClose keeps its own token source.
                    Disconnect();
                    if (_eventHandler != null)
                    {
                        _eventHandler.OnError("Se excedió el número máximo de intentos de reconexión");
                        _eventHandler.OnClose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Si se produce una cancelación durante la conexión
                _isConnected = false;
                _connectionState = SSE_STATE_CLOSED;

                // This catch is reached only when the token was already cancelled as the filter
                // above ran, so it just marks the client closed; Disconnect reports the close
                // itself.
                if (_eventHandler != null && !cancellationToken.IsCancellationRequested)
                {
                    _eventHandler.OnError($"Conexión cerrada: {ex.Message}");
                    _eventHandler.OnClose();
                }
            }
        }

        public CalreRen_SseClient SetMaxRetries(int retries)
        {
            // Read at each failure, so a change affects a connection already running. A value of 0
            // ends the connection on its first failure.
            _maxRetries = retries;
            return this;
        }

        public bool IsConnected()
        {
            // True only from a successful open until an error, a server close or a Disconnect.
            return _isConnected;
        }

        public void Dispose()
        {
            // Disconnect runs first, so an open connection still raises OnClose before the client
            // is disposed.
            Disconnect();
            if (_httpClient != null)
            {
                _httpClient.Dispose();
                _httpClient = null;
            }
            if (_cancellationSource != null)
            {
                _cancellationSource.Dispose();
                _cancellationSource = null;
            }
        }
    }
}
