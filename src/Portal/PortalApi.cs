using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WeldeRia.MK.Portal
{
    /// <summary>
    /// The HTTP client of the MK portal: one login, then the calls that it authorizes.
    /// </summary>
    public class PortalApi
    {
        /// <summary>
        /// The answers with which the portal refuses a change: they make a member return false.
        /// </summary>
        private static readonly HttpStatusCode[] Refusals =
        {
            HttpStatusCode.NotFound, HttpStatusCode.Conflict, (HttpStatusCode)423
        };

        /// <summary>
        /// The base address of the environment of the last login.
        /// </summary>
        private Uri baseAddress;

        /// <summary>
        /// The token of the last login, sent as the bearer of every later call.
        /// </summary>
        private string token;

        /// <summary>
        /// Signs in with a user name and password.
        /// </summary>
        public bool LoginWithUserName(Environment environment, string userName, string password)
        {
            return Login(environment, "login", new JObject { ["userName"] = userName, ["password"] = password });
        }

        /// <summary>
        /// Signs in with the company's NIP and the licence's signature.
        /// </summary>
        public bool LoginWithLicence(Environment environment, string nip, string signature)
        {
            return Login(environment, "login/licence", new JObject { ["nip"] = nip, ["signature"] = signature });
        }

        /// <summary>
        /// Signs in to another company's data with the key that it shared.
        /// </summary>
        public bool LoginWithDataSharingKey(Environment environment, string companyNip, string key, string nip, string signature)
        {
            var body = new JObject { ["companyNip"] = companyNip, ["key"] = key, ["nip"] = nip, ["signature"] = signature };
            return Login(environment, "login/data-sharing-key", body);
        }

        /// <summary>
        /// Signs out and forgets the token.
        /// </summary>
        public bool Logout()
        {
            if (Send("DELETE", "login", null, null, HttpStatusCode.Unauthorized) == null)
            {
                return false;
            }
            token = null;
            return true;
        }

        /// <summary>
        /// Uploads a file as binary data and returns its hash.
        /// </summary>
        public string PostBinaryData(string fileName)
        {
            return (string)ReadJson(SendFile("POST", "binary-data", fileName))["hash"];
        }

        /// <summary>
        /// Downloads the binary data of a hash into a file.
        /// </summary>
        public void GetBinaryData(string fileName, string hash)
        {
            File.WriteAllBytes(fileName, Send("GET", "binary-data/" + hash, null, null));
        }

        /// <summary>
        /// Adds binary data that the portal holds to a ledger entry.
        /// </summary>
        public void AddLedgerEntriesBinaryData(string uid, string fileName, string hash)
        {
            SendJson("POST", "ledger-entries/" + uid + "/binary-data", new JObject { ["fileName"] = fileName, ["hash"] = hash });
        }

        /// <summary>
        /// Uploads a file as the one binary data of a ledger entry.
        /// </summary>
        public void PutLedgerEntryBinaryData(string uid, string fileName)
        {
            SendFile("PUT", "ledger-entries/" + uid + "/binary-data?fileName=" + Uri.EscapeDataString(Path.GetFileName(fileName)), fileName);
        }

        /// <summary>
        /// Downloads a ledger entry into a file.
        /// </summary>
        public void GetLedgerEntry(string fileName, string uid)
        {
            File.WriteAllBytes(fileName, Send("GET", "ledger-entries/" + uid, null, null));
        }

        /// <summary>
        /// Downloads the ledger entries dated from..to into a file.
        /// </summary>
        public void GetLedgerEntries(string fileName, string from, string to)
        {
            File.WriteAllBytes(fileName, Send("GET", "ledger-entries" + Range(from, to), null, null));
        }

        /// <summary>
        /// Merges content into a ledger entry and tells whether the entry is removed.
        /// </summary>
        public bool PatchLedgerEntry(string uid, string content, ref bool isRemoved)
        {
            byte[] answer = SendJson("PATCH", "ledger-entries/" + uid, content, Refusals);
            if (answer == null)
            {
                return false;
            }
            isRemoved = (bool?)ReadJson(answer)["removed"] == true;
            return true;
        }

        /// <summary>
        /// Downloads the documents dated from..to into a file.
        /// </summary>
        public void GetDocuments(string fileName, string from, string to)
        {
            File.WriteAllBytes(fileName, Send("GET", "documents" + Range(from, to), null, null));
        }

        /// <summary>
        /// Merges content into a document.
        /// </summary>
        public bool PatchDocument(string uid, string content)
        {
            return SendJson("PATCH", "documents/" + uid, content, Refusals) != null;
        }

        /// <summary>
        /// Uploads a file and adds a result, with that file, to a month's ledger results.
        /// </summary>
        public void PostLedgerResult(int year, int month, string name, string remarks, string code, string subCode, decimal value, string filePath)
        {
            var body = new JObject
            {
                ["name"] = name,
                ["remarks"] = remarks,
                ["code"] = code,
                ["subCode"] = subCode,
                ["value"] = value,
                ["fileName"] = Path.GetFileName(filePath),
                ["hash"] = PostBinaryData(filePath)
            };
            SendJson("POST", "ledger-results/" + year + "/" + month, body);
        }

        /// <summary>
        /// Deletes a month's ledger results.
        /// </summary>
        public void DeleteLedgerResults(int year, int month)
        {
            Send("DELETE", "ledger-results/" + year + "/" + month, null, null);
        }

        /// <summary>
        /// Merges content into the company's settings of a year.
        /// </summary>
        public bool PatchCompanySetting(int year, string content)
        {
            return SendJson("PATCH", "company-settings/" + year, content, Refusals) != null;
        }

        /// <summary>
        /// Merges content into the natural person's record of a year.
        /// </summary>
        public bool PatchNaturalPerson(int year, string content)
        {
            return SendJson("PATCH", "natural-person/" + year, content, Refusals) != null;
        }

        /// <summary>
        /// Merges content into the natural person's social insurance of a year.
        /// </summary>
        public bool PatchNaturalPersonSocialInsurance(int year, string content)
        {
            return SendJson("PATCH", "natural-person-social-insurance/" + year, content, Refusals) != null;
        }

        /// <summary>
        /// Downloads the ledger accounts of a year into a file.
        /// </summary>
        public void GetLedgerAccounts(int year, string fileName)
        {
            File.WriteAllBytes(fileName, Send("GET", "ledger-accounts/" + year, null, null));
        }

        /// <summary>
        /// Adds a ledger account to a year.
        /// </summary>
        public bool AddLedgerAccount(int year, string content)
        {
            return SendJson("POST", "ledger-accounts/" + year, content, Refusals) != null;
        }

        /// <summary>
        /// Merges content into a ledger account.
        /// </summary>
        public bool PatchLedgerAccount(int year, int number, string content)
        {
            return SendJson("PATCH", "ledger-accounts/" + year + "/" + number, content, Refusals) != null;
        }

        /// <summary>
        /// Deletes a ledger account.
        /// </summary>
        public bool DeleteLedgerAccount(int year, int number)
        {
            return Send("DELETE", "ledger-accounts/" + year + "/" + number, null, null, Refusals) != null;
        }

        /// <summary>
        /// Downloads the company archive into a file and takes its lock.
        /// </summary>
        public CheckoutResult CompanyArchiveCheckout(string fileName)
        {
            try
            {
                File.WriteAllBytes(fileName, Send("POST", "company-archive/checkout", new byte[0], null));
                return CheckoutResult.Success;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                switch ((int)response.StatusCode)
                {
                    case 403:
                        return CheckoutResult.Forbidden;
                    case 423:
                        return CheckoutResult.Locked;
                    case 404:
                        return CheckoutResult.Error;
                }
                throw;
            }
        }

        /// <summary>
        /// Makes the binary data of a hash the company archive, releasing its lock or keeping it.
        /// </summary>
        public bool CompanyArchiveCheckin(string hash, bool release)
        {
            return SendJson("PUT", "company-archive", new JObject { ["hash"] = hash, ["release"] = release }, Refusals) != null;
        }

        /// <summary>
        /// Uploads a backup archive with the contact to tell about it.
        /// </summary>
        public bool AddBackupArchive(string fileName, string email, string phone)
        {
            string path = "backup-archives?email=" + Uri.EscapeDataString(email) + "&phone=" + Uri.EscapeDataString(phone);
            return SendFile("POST", path, fileName, Refusals) != null;
        }

        /// <summary>
        /// The query of a date range.
        /// </summary>
        private static string Range(string from, string to)
        {
            return "?from=" + Uri.EscapeDataString(from) + "&to=" + Uri.EscapeDataString(to);
        }

        /// <summary>
        /// Parses an answer as a JSON object.
        /// </summary>
        private static JObject ReadJson(byte[] answer)
        {
            return JObject.Parse(Encoding.UTF8.GetString(answer));
        }

        /// <summary>
        /// Signs in at the environment's address and keeps the token; false when the portal answers 401.
        /// </summary>
        private bool Login(Environment environment, string path, JObject body)
        {
            baseAddress = new Uri(System.Environment.GetEnvironmentVariable("MK_PORTAL_" + environment.ToString().ToUpperInvariant()));
            token = null;
            byte[] answer = SendJson("POST", path, body, HttpStatusCode.Unauthorized);
            if (answer == null)
            {
                return false;
            }
            token = (string)ReadJson(answer)["token"];
            return true;
        }

        /// <summary>
        /// Sends JSON; null when the portal refuses with one of the refusals.
        /// </summary>
        private byte[] SendJson(string method, string path, object content, params HttpStatusCode[] refusals)
        {
            return Send(method, path, Encoding.UTF8.GetBytes(content.ToString()), "application/json", refusals);
        }

        /// <summary>
        /// Sends a file's bytes; null when the portal refuses with one of the refusals.
        /// </summary>
        private byte[] SendFile(string method, string path, string fileName, params HttpStatusCode[] refusals)
        {
            return Send(method, path, File.ReadAllBytes(fileName), "application/octet-stream", refusals);
        }

        /// <summary>
        /// Sends a request and returns the answer's bytes; null when the portal refuses with one of
        /// the refusals, else an error status throws the WebException.
        /// </summary>
        private byte[] Send(string method, string path, byte[] body, string contentType, params HttpStatusCode[] refusals)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(baseAddress, path));
            request.Method = method;
            if (token != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
            }
            if (body != null)
            {
                request.ContentType = contentType;
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            try
            {
                using (WebResponse response = request.GetResponse())
                using (var answer = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(answer);
                    return answer.ToArray();
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                response.GetResponseStream().Close();
                if (refusals.Contains(response.StatusCode))
                {
                    return null;
                }
                throw;
            }
        }
    }
}
