// Stand-in for the company's server: the HTTP side. An HttpListener on http://127.0.0.1:PORT/
// answers the app's GET (JSON) and POST (plain text) requests from one ServerData instance, so
// several servers can run side by side in one process (no static state).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using LIBSaisieFrais.Models;
using Newtonsoft.Json;

namespace SaisieFrais.Server
{
    public sealed class CompanyServer : IDisposable
    {
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        private readonly object gate = new object();
        private readonly ServerData data;
        private HttpListener listener;
        private Task acceptLoop;
        private volatile bool stopping;

        /// <summary>The seed file copied next to the server assembly (and next to any project that references it).</summary>
        public static string DefaultDataFile => Path.Combine(AppContext.BaseDirectory, "data.json");

        /// <summary>Loads this instance's own copy of the data; changes stay in memory.</summary>
        public CompanyServer(string dataFile)
        {
            data = ServerData.Load(dataFile);
        }

        public int Port { get; private set; }

        /// <summary>http://127.0.0.1:PORT (no trailing slash), once started.</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port.ToString(CultureInfo.InvariantCulture);

        /// <summary>Monday (midnight) from which the visits' day offsets count.</summary>
        public DateTime Monday => data.Monday;

        /// <summary>A stored charge with all its fields (VAT, picture, document...) as JSON, null when
        /// unknown: what the company would see of a posted charge.</summary>
        public string StoredCharge(string index)
        {
            lock (gate) return data.StoredChargeJson(index);
        }

        public void Start(int port)
        {
            if (listener != null) throw new InvalidOperationException("The server is already started.");
            var l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture) + "/");
            l.Start();
            listener = l;
            Port = port;
            acceptLoop = Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            stopping = true;
            HttpListener l = listener;
            if (l == null) return;
            try { l.Stop(); } catch (Exception) { }
            try { l.Close(); } catch (Exception) { }
            try { acceptLoop?.Wait(TimeSpan.FromSeconds(2)); } catch (Exception) { }
        }

        private async Task AcceptLoop()
        {
            while (!stopping)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    if (stopping || !listener.IsListening) break;
                    continue;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                reply = Route(context.Request);
            }
            catch (Exception exception)
            {
                reply = Reply.Text(500, "#Erreur interne du serveur : " + exception.Message);
            }

            try
            {
                HttpListenerResponse response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                response.ContentLength64 = reply.Body.Length;
                if (reply.Body.Length > 0)
                    response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.OutputStream.Close();
                response.Close();
            }
            catch (Exception)
            {
                // The client went away or the server is stopping.
            }
        }

        // ------------------------------------------------------------------ routing

        private Reply Route(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            bool get = request.HttpMethod == "GET";
            bool post = request.HttpMethod == "POST";
            NameValueCollection q = HttpUtility.ParseQueryString(request.Url.Query);

            switch (path)
            {
                case "/cost/categories":
                    if (!get) return NotAllowed();
                    return WithInt(q, "idCompany", id => Json(() => data.Categories(id)));
                case "/cost/countries":
                    if (!get) return NotAllowed();
                    return Json(() => data.Countries());
                case "/cost/companycountries":
                    if (!get) return NotAllowed();
                    return Json(() => data.CompanyCountries());
                case "/cost/workers":
                    if (!get) return NotAllowed();
                    return Json(() => data.Workers());
                case "/cost/subcategories":
                    if (!get) return NotAllowed();
                    return WithInt(q, "idCompany", language => Json(() => data.SubCategories(language)));
                case "/cost/charges":
                    if (get) return WithLong(q, "idWorker", id => Json(() => data.Charges(id)));
                    if (post) return PostCharge(request);
                    return NotAllowed();
                case "/cost/cost":
                    if (!get) return NotAllowed();
                    return CostPage(q);
                case "/cost/index":
                    if (!get) return NotAllowed();
                    return WithLong(q, "idWorker", id => Json(() => data.ChargeCount(id)));
                case "/cost/mileageallowances":
                    if (!get) return NotAllowed();
                    return WithLong(q, "idCountry", id =>
                    {
                        string category = q["category"];
                        if (!string.IsNullOrEmpty(category) && !string.Equals(category, "MILEAGE_COSTS", StringComparison.OrdinalIgnoreCase))
                            return Json(() => 0f);
                        return Json(() => data.MileageRate(id));
                    });
                case "/cost/delete":
                    if (!post) return NotAllowed();
                    return PostText<IndexBody>(request, b => data.DeleteCharge(b.index));
                case "/cars/mileage":
                    if (!post) return NotAllowed();
                    return PostText<MileageBody>(request, b =>
                    {
                        if (b.idWorker == null) return "#Le collaborateur est absent de la requête.";
                        if (b.mileage == null) return "#Le kilométrage est absent de la requête.";
                        return data.UpdateMileage(b.idWorker.Value, b.mileage.Value, b.registration);
                    });
                case "/user/forgotpassword":
                    if (!post) return NotAllowed();
                    return PostText<LoginBody>(request, b => data.ForgotPassword(b.login));
                case "/user/connect":
                    if (!post) return NotAllowed();
                    return UserConnect(request);
                case "/roadmap/currentweek":
                    if (!get) return NotAllowed();
                    return CurrentWeek(q);
                case "/roadmap/getcurrentdetail":
                    if (!get) return NotAllowed();
                    return WithLong(q, "idServices", id =>
                    {
                        long idWorker;
                        TryLong(q["idWorkers"], out idWorker);
                        return Json(() => data.CurrentDetail(id, idWorker));
                    });
                case "/roadmap/getcurrentdetaileffectivelist":
                    if (!get) return NotAllowed();
                    return WithLong(q, "idServices", id => Json(() => data.EffectiveList(id)));
                case "/roadmap/getreportappelprepa":
                    if (!get) return NotAllowed();
                    return WithLong(q, "idServices", id => Pdf(() => data.Report("appelprepa", id, null)));
                case "/roadmap/getreportlastinventory":
                    if (!get) return NotAllowed();
                    return WithLong(q, "idServices", id => Pdf(() => data.Report("lastinventory", id, null)));
                case "/roadmap/getreportprevisite":
                    if (!get) return NotAllowed();
                    return WithLong(q, "idServices", id => Pdf(() => data.Report("previsite", id, q["lang"])));
                default:
                    return Reply.Text(404, "#Chemin inconnu : " + request.Url.AbsolutePath);
            }
        }

        private Reply CostPage(NameValueCollection q)
        {
            string index = q["index"];
            if (string.IsNullOrWhiteSpace(index)) return BadParameter("index");
            int idCompany = 1;
            if (q["idCompany"] != null && !int.TryParse(q["idCompany"], NumberStyles.Integer, CultureInfo.InvariantCulture, out idCompany))
                return BadParameter("idCompany");
            lock (gate)
            {
                CostPage page = data.Cost(index, idCompany);
                if (page == null) return Reply.Text(404, "#Aucune dépense ne porte la référence " + index + ".");
                return Reply.Json(JsonConvert.SerializeObject(page));
            }
        }

        private Reply CurrentWeek(NameValueCollection q)
        {
            long id;
            if (!TryLong(q["id"], out id)) return BadParameter("id");
            DateTime start;
            long ticks;
            if (q["date"] == null) start = data.Monday;
            else if (TryLong(q["date"], out ticks) && ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks - TimeSpan.TicksPerDay * 7) start = new DateTime(ticks);
            else return BadParameter("date");
            int? numWeek = null;
            int n;
            if (q["numWeek"] != null && int.TryParse(q["numWeek"], NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) numWeek = n;
            return Json(() => data.CurrentWeek(id, start, numWeek));
        }

        private Reply UserConnect(HttpListenerRequest request)
        {
            // Always a Connect object: the app deserializes the answer whatever it is.
            ConnectBody body;
            try
            {
                body = JsonConvert.DeserializeObject<ConnectBody>(ReadBody(request));
            }
            catch (JsonException)
            {
                body = null;
            }
            Connect answer;
            lock (gate)
            {
                answer = body == null
                    ? new Connect { pass = false, message = "#Requête de connexion invalide." }
                    : data.Connect(body.login, body.password, body.version);
            }
            return Reply.Text(200, JsonConvert.SerializeObject(answer), "application/json; charset=utf-8");
        }

        private Reply PostCharge(HttpListenerRequest request)
        {
            return PostText<ChargeBody>(request, b => data.AddCharge(b.charge, b.picture, b.document, b.documentExtension));
        }

        // ------------------------------------------------------------------ helpers

        private Reply PostText<T>(HttpListenerRequest request, Func<T, string> action) where T : class
        {
            T body;
            try
            {
                body = JsonConvert.DeserializeObject<T>(ReadBody(request));
            }
            catch (Exception exception) when (exception is JsonException || exception is FormatException)
            {
                return Reply.Text(400, "#Requête invalide : " + exception.Message);
            }
            if (body == null) return Reply.Text(400, "#Requête vide.");
            lock (gate)
            {
                return Reply.Text(200, action(body));
            }
        }

        private Reply Json<T>(Func<T> read)
        {
            lock (gate)
            {
                return Reply.Json(JsonConvert.SerializeObject(read()));
            }
        }

        /// <summary>The PDF as a JSON base64 string, or an empty body when there is no report.</summary>
        private Reply Pdf(Func<byte[]> build)
        {
            byte[] pdf;
            lock (gate)
            {
                pdf = build();
            }
            if (pdf == null || pdf.Length == 0) return new Reply(200, "application/json; charset=utf-8", Array.Empty<byte>());
            return Reply.Json(JsonConvert.SerializeObject(pdf));
        }

        private static Reply WithInt(NameValueCollection q, string name, Func<int, Reply> next)
        {
            int value;
            if (!int.TryParse(q[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return BadParameter(name);
            return next(value);
        }

        private static Reply WithLong(NameValueCollection q, string name, Func<long, Reply> next)
        {
            long value;
            if (!TryLong(q[name], out value)) return BadParameter(name);
            return next(value);
        }

        private static bool TryLong(string text, out long value)
        {
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        private static Reply BadParameter(string name) => Reply.Text(400, "#Paramètre absent ou invalide : " + name);

        private static Reply NotAllowed() => Reply.Text(405, "#Méthode non autorisée.");

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Utf8))
            {
                return reader.ReadToEnd();
            }
        }

        private sealed class Reply
        {
            public Reply(int status, string contentType, byte[] body)
            {
                Status = status;
                ContentType = contentType;
                Body = body;
            }

            public int Status { get; }
            public string ContentType { get; }
            public byte[] Body { get; }

            public static Reply Json(string json) => new Reply(200, "application/json; charset=utf-8", Utf8.GetBytes(json));

            public static Reply Text(int status, string text, string contentType = "text/plain; charset=utf-8")
                => new Reply(status, contentType, Utf8.GetBytes(text ?? string.Empty));
        }

        // Request bodies, named as the app sends them.
        private sealed class ConnectBody
        {
            public string login { get; set; }
            public string password { get; set; }
            public string version { get; set; }
        }

        private sealed class LoginBody
        {
            public string login { get; set; }
        }

        private sealed class IndexBody
        {
            public string index { get; set; }
        }

        private sealed class MileageBody
        {
            public long? idWorker { get; set; }
            public long? mileage { get; set; }
            public string registration { get; set; }
        }

        private sealed class ChargeBody
        {
            public PostCharges charge { get; set; }
            public byte[] picture { get; set; }
            public byte[] document { get; set; }
            public string documentExtension { get; set; }
        }
    }
}
