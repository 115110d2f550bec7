// Stand-in for the cloud printer service and its blob store (not the real service). It speaks the
// HTTP API that the component's cloud transfer layer uses, on 127.0.0.1 only, and keeps real state
// in memory: companies with accounts and a printer group tree (loaded from a JSON file such as
// cloud.json), access tokens with chained session ids, print requests and uploaded files. Every
// answer is computed from that state. Tests run it in-process; as a program it serves by hand:
//   mono CloudStandIn.exe [--port N] [--config cloud.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudStandIn
{
    public class Device
    {
        public int clp_device_id { get; set; }
        public string printer_name { get; set; }
        public string login_id { get; set; }
        public string last_login_at { get; set; }
        public int pause_status { get; set; }
        public int device_status { get; set; }
        public string detail_status { get; set; } = string.Empty;
    }

    public class Group
    {
        public int group_id { get; set; }
        public string group_name1 { get; set; }
        public List<Device> devices { get; set; } = new List<Device>();
        public List<Group> children_groups { get; set; } = new List<Group>();

        public IEnumerable<Group> All()
        {
            return new[] { this }.Concat(children_groups.SelectMany(g => g.All()));
        }
    }

    public class Company
    {
        public string company_id { get; set; }
        public int edition { get; set; }
        public Dictionary<string, string> users { get; set; } = new Dictionary<string, string>();
        public Group root { get; set; }

        public Device FindDevice(int nDeviceId)
        {
            return root.All().SelectMany(g => g.devices).FirstOrDefault(d => d.clp_device_id == nDeviceId);
        }
    }

    public class Token
    {
        public Company Company;
        public string SessionId;
        public string Software;
    }

    public class PrintRequest
    {
        public int Id;
        public Company Company;
        public int DeviceId;
        public string DocumentName;
        /// <summary>uploading, queued or canceled</summary>
        public string Status = "uploading";
        public HashSet<string> ConfirmedFiles = new HashSet<string>();
    }

    public class CloudService : IDisposable
    {
        private readonly object m_oLock = new object();
        private readonly byte[] m_bySigningKey = Guid.NewGuid().ToByteArray();
        private HttpListener m_oListener;
        private int m_nNextPrintRequestId = 1;

        public List<Company> Companies = new List<Company>();
        public Dictionary<string, Token> Tokens = new Dictionary<string, Token>();
        public Dictionary<int, PrintRequest> PrintRequests = new Dictionary<int, PrintRequest>();
        /// <summary>Uploaded files by path, e.g. "clp/1/000001_doc.txt"</summary>
        public Dictionary<string, byte[]> Blobs = new Dictionary<string, byte[]>();
        /// <summary>Fault: the next upload is stored with one byte altered (an MD5 mismatch)</summary>
        public bool CorruptNextPut;

        public string BaseAddress { get; private set; }

        public CloudService(string sConfigPath)
        {
            Companies = JObject.Parse(File.ReadAllText(sConfigPath))["companies"].ToObject<List<Company>>();
        }

        /// <summary>Starts serving on 127.0.0.1; port 0 takes a free port.</summary>
        public CloudService Start(int nPort = 0)
        {
            if (nPort == 0)
            {
                TcpListener oProbe = new TcpListener(IPAddress.Loopback, 0);
                oProbe.Start();
                nPort = ((IPEndPoint)oProbe.LocalEndpoint).Port;
                oProbe.Stop();
            }
            BaseAddress = "http://127.0.0.1:" + nPort + "/";
            m_oListener = new HttpListener();
            m_oListener.Prefixes.Add(BaseAddress);
            m_oListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return this;
        }

        /// <summary>Forgets every issued session id, as when the service restarts its sessions.</summary>
        public void ExpireSessions()
        {
            lock (m_oLock)
            {
                foreach (Token oToken in Tokens.Values)
                {
                    oToken.SessionId = Guid.NewGuid().ToString("N");
                }
            }
        }

        public void Dispose()
        {
            m_oListener?.Close();
        }

        private void Serve()
        {
            while (m_oListener.IsListening)
            {
                HttpListenerContext oContext;
                try
                {
                    oContext = m_oListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(oContext));
            }
        }

        private void Handle(HttpListenerContext oContext)
        {
            int nStatus;
            object oBody;
            string sSessionId = null;
            lock (m_oLock)
            {
                try
                {
                    string sPath = Uri.UnescapeDataString(oContext.Request.Url.AbsolutePath).TrimStart('/');
                    byte[] byBody;
                    using (MemoryStream oStream = new MemoryStream())
                    {
                        oContext.Request.InputStream.CopyTo(oStream);
                        byBody = oStream.ToArray();
                    }
                    if (oContext.Request.HttpMethod == "PUT" && sPath.StartsWith("blob/"))
                    {
                        nStatus = PutBlob(oContext.Request, sPath.Substring(5), byBody);
                        oBody = null;
                    }
                    else
                    {
                        JObject oRequest = byBody.Length > 0 ? JObject.Parse(Encoding.UTF8.GetString(byBody)) : new JObject();
                        nStatus = Api(oContext.Request, sPath, oRequest, out oBody, ref sSessionId);
                    }
                }
                catch (Exception ex)
                {
                    nStatus = 500;
                    oBody = Error("internal", ex.Message);
                }
            }
            try
            {
                oContext.Response.StatusCode = nStatus;
                if (sSessionId != null)
                {
                    oContext.Response.Headers["X-Session-Id"] = sSessionId;
                }
                byte[] byReply = Encoding.UTF8.GetBytes(oBody == null ? string.Empty : JsonConvert.SerializeObject(oBody));
                oContext.Response.ContentType = "application/json; charset=utf-8";
                oContext.Response.ContentLength64 = byReply.Length;
                oContext.Response.OutputStream.Write(byReply, 0, byReply.Length);
                oContext.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        private static object Error(string sCode, string sMessage)
        {
            return new { code = sCode, message = sMessage, detail = sMessage };
        }

        private int Api(HttpListenerRequest oHttp, string sPath, JObject oRequest, out object oBody, ref string sSessionId)
        {
            if (sPath == "api/v1/auth/token")
            {
                Company oCompany = Companies.FirstOrDefault(c => c.company_id == (string)oRequest["company_id"]);
                string sPassword;
                if (oCompany == null || !oCompany.users.TryGetValue((string)oRequest["login_id"] ?? string.Empty, out sPassword) || sPassword != (string)oRequest["password"])
                {
                    oBody = Error("unauthorized", "The company, login id or password is wrong.");
                    return 401;
                }
                string sAccessToken = Guid.NewGuid().ToString("N");
                Token oNewToken = new Token { Company = oCompany, SessionId = Guid.NewGuid().ToString("N") };
                Tokens[sAccessToken] = oNewToken;
                RecordSoftware(oHttp, oNewToken);
                sSessionId = oNewToken.SessionId;
                oBody = new { access_token = sAccessToken, edition = oCompany.edition };
                return 200;
            }

            // Every other call needs a known token and the session id issued last for it.
            string sAuthorization = oHttp.Headers["Authorization"] ?? string.Empty;
            Token oToken;
            if (!sAuthorization.StartsWith("Bearer ") || !Tokens.TryGetValue(sAuthorization.Substring(7), out oToken))
            {
                oBody = Error("unauthorized", "The access token is not valid.");
                return 401;
            }
            if (oHttp.Headers["X-Session-Id"] != oToken.SessionId)
            {
                oBody = Error("session", "The session id is not the one issued last.");
                return 401;
            }
            oToken.SessionId = sSessionId = Guid.NewGuid().ToString("N");
            RecordSoftware(oHttp, oToken);
            Company oMine = oToken.Company;

            int nDeviceId = (int?)oRequest["clp_device_id"] ?? 0;
            PrintRequest oPrint;
            PrintRequests.TryGetValue((int?)oRequest["print_req_id"] ?? 0, out oPrint);
            if (oPrint != null && oPrint.Company != oMine)
            {
                oPrint = null;
            }
            Device oDevice = oMine.FindDevice(nDeviceId);
            oBody = new { };
            switch (sPath.Substring("api/v1/clp/".Length))
            {
                case "printers":
                    int nGroupId = (int?)oRequest["group_id"] ?? 0;
                    Group oGroup = nGroupId == 0 ? oMine.root : oMine.root.All().FirstOrDefault(g => g.group_id == nGroupId);
                    if (oGroup == null)
                    {
                        oBody = Error("not_found", "No such group.");
                        return 404;
                    }
                    if (nGroupId != 0 && (int?)oRequest["include_child_group"] != 1)
                    {
                        oGroup = new Group { group_id = oGroup.group_id, group_name1 = oGroup.group_name1, devices = oGroup.devices };
                    }
                    oBody = new { groups = oGroup };
                    return 200;
                case "print_request":
                    if (oDevice == null)
                    {
                        oBody = Error("not_found", "No such printer.");
                        return 404;
                    }
                    oPrint = new PrintRequest { Id = m_nNextPrintRequestId++, Company = oMine, DeviceId = nDeviceId, DocumentName = (string)oRequest["document_name"] };
                    PrintRequests[oPrint.Id] = oPrint;
                    oBody = new { print_req_id = oPrint.Id, directory_url = DirectoryUrl(oPrint), shared_access_signature = Signature(oPrint), saved_type = (int?)oRequest["save_file"] ?? 0 };
                    return 200;
                case "printers_device_id":
                case "print_pause":
                case "print_resume":
                    if (oDevice == null)
                    {
                        oBody = Error("not_found", "No such printer.");
                        return 404;
                    }
                    if (sPath.EndsWith("printers_device_id"))
                    {
                        oBody = new
                        {
                            clp_device_id = nDeviceId,
                            oDevice.pause_status,
                            oDevice.device_status,
                            oDevice.detail_status,
                            print_reqs = PrintRequests.Values.Where(p => p.DeviceId == nDeviceId && p.Company == oMine && (p.Status == "uploading" || p.Status == "queued"))
                                .Select(p => new { print_req_id = p.Id, document_name = p.DocumentName, status = p.Status }).ToList(),
                        };
                    }
                    else
                    {
                        oDevice.pause_status = sPath.EndsWith("print_pause") ? 1 : 0;
                    }
                    return 200;
            }

            // The rest act on a print request of this company.
            if (oPrint == null)
            {
                oBody = Error("not_found", "No such print request.");
                return 404;
            }
            switch (sPath.Substring("api/v1/clp/".Length))
            {
                case "upload_complete":
                    foreach (JToken oFile in oRequest["file_infos"] ?? new JArray())
                    {
                        string sFileName = (string)oFile["file_name"];
                        byte[] byBlob;
                        if (!Blobs.TryGetValue(BlobPath(oPrint, sFileName), out byBlob))
                        {
                            oBody = new { error_file_name = sFileName };
                            return 410;
                        }
                        if (Md5(byBlob) != (string)oFile["md5_checksum"])
                        {
                            oBody = new { error_file_name = sFileName };
                            return 400;
                        }
                        oPrint.ConfirmedFiles.Add(sFileName);
                    }
                    return 200;
                case "request_complete":
                    if (oPrint.Status == "canceled")
                    {
                        oBody = new { error_file_name = string.Empty };
                        return 410;
                    }
                    if (oPrint.ConfirmedFiles.Count < ((int?)oRequest["file_count"] ?? 0))
                    {
                        return 202;
                    }
                    oPrint.Status = oPrint.Status == "uploading" ? "queued" : oPrint.Status;
                    Console.WriteLine("print request {0} ({1}, printer {2}): {3}", oPrint.Id, oPrint.DocumentName, oPrint.DeviceId, oPrint.Status);
                    return 200;
                case "print_cancel":
                    oPrint.Status = "canceled";
                    return 200;
            }
            oBody = Error("not_found", "No such API.");
            return 404;
        }

        private static void RecordSoftware(HttpListenerRequest oHttp, Token oToken)
        {
            oToken.Software = oHttp.Headers["X-Software"] ?? oToken.Software;
        }

        /// <summary>Stores an upload whose shared access signature is valid and unexpired.</summary>
        private int PutBlob(HttpListenerRequest oHttp, string sPath, byte[] byBody)
        {
            string sExpiry = oHttp.QueryString["se"] ?? string.Empty;
            string sDirectory = sPath.Substring(0, sPath.LastIndexOf('/') + 1);
            DateTime dtExpiry;
            // In this stub the signature is a lowercase hex HMAC-SHA256 over only the directory
            // and the expiry. This differs from an Azure Blob Storage shared access signature,
            // which is Base64 and also signs permissions, resource and version.
            if (oHttp.QueryString["sig"] != Sign(sDirectory + "|" + sExpiry)
                || !DateTime.TryParse(sExpiry, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out dtExpiry) || dtExpiry < DateTime.UtcNow)
            {
                return 403;
            }
            if (oHttp.Headers["x-ms-blob-type"] != "BlockBlob")
            {
                return 400;
            }
            if (CorruptNextPut && byBody.Length > 0)
            {
                CorruptNextPut = false;
                byBody[0] ^= 0xFF;
            }
            Blobs[sPath] = byBody;
            Console.WriteLine("stored {0} ({1} bytes)", sPath, byBody.Length);
            return 201;
        }

        public static string BlobPath(PrintRequest oPrint, string sFileName)
        {
            return "clp/" + oPrint.Id + "/" + sFileName;
        }

        private string DirectoryUrl(PrintRequest oPrint)
        {
            return BaseAddress + "blob/" + BlobPath(oPrint, string.Empty);
        }

        private string Signature(PrintRequest oPrint)
        {
            string sExpiry = DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ");
            return "?se=" + Uri.EscapeDataString(sExpiry) + "&sig=" + Sign(BlobPath(oPrint, string.Empty) + "|" + sExpiry);
        }

        private string Sign(string sText)
        {
            using (HMACSHA256 oHmac = new HMACSHA256(m_bySigningKey))
            {
                return BitConverter.ToString(oHmac.ComputeHash(Encoding.UTF8.GetBytes(sText))).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public static string Md5(byte[] byData)
        {
            using (MD5 oMd5 = MD5.Create())
            {
                return BitConverter.ToString(oMd5.ComputeHash(byData)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public static void Main(string[] args)
        {
            int nPort = 0;
            string sConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                {
                    nPort = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--config")
                {
                    sConfig = args[i + 1];
                }
            }
            using (CloudService oService = new CloudService(sConfig).Start(nPort))
            {
                Console.WriteLine("Cloud printer stand-in at " + oService.BaseAddress + " (put it in <SasAddress> of MLComponentSettings.xml); Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
