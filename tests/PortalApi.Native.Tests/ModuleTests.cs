using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Calls Module1 as the host does, against the stand-in portal started afresh for each test and signed in to.
/// </summary>
public unsafe class ModuleTests : IDisposable
{
    /// <summary>
    /// The stand-in portal of this test.
    /// </summary>
    private readonly PortalServer portal;

    /// <summary>
    /// A folder for the files that the calls read and write.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// Starts the portal on a free loopback port, points MK_PORTAL_TEST at it and signs in.
    /// </summary>
    public ModuleTests()
    {
        // Each test gets a new port and a newly seeded portal, so nothing an earlier test wrote or
        // locked carries over.
        string prefix = "http://127.0.0.1:" + FreePort() + "/";
        portal = new PortalServer(prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal.json"));
        portal.Start();
        // MK_PORTAL_TEST is process-wide, so tests running side by side would point each other's
        // calls at the wrong portal. That is why the assembly disables test parallelization.
        System.Environment.SetEnvironmentVariable("MK_PORTAL_TEST", prefix);
        // A result of 1 means signed in. A refused password gives 0, as in SignInAndOut.
        Assert.Equal(1, Login("anna.nowak", "Ksiegowa2026"));
    }

    /// <summary>
    /// Stops the portal and removes the files.
    /// </summary>
    public void Dispose()
    {
        // Closing the listener makes GetContext throw, which ends the portal's serving thread.
        portal.Dispose();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// A wrong password is refused, a login and logout succeed, and a call after the logout is a 401.
    /// </summary>
    [Fact]
    public void SignInAndOut()
    {
        Assert.Equal(0, Login("anna.nowak", "wrong"));
        Assert.Equal(1, Login("anna.nowak", "Ksiegowa2026"));
        int result = 0;
        Assert.Equal(0, Module1.Logout(&result));
        Assert.Equal(1, result);

        // The logout removed the token on the portal, so this call is answered 401. It returns 4,
        // and the status code and message are kept for the calls below.
        Assert.Equal(4, Module1.GetLedgerAccounts(2026, C(PathOf("accounts.json"))));
        int status = 0;
        Assert.Equal(0, Module1.GetLastWebExceptionStatusCode(&status));
        Assert.Equal(401, status);
        Assert.Contains("401", LastWebException());
    }

    /// <summary>
    /// The licence-signed logins answer 8: no licence passes.
    /// </summary>
    [Fact]
    public void LicenceSignedLoginsArePaymentRequired()
    {
        int result = 0;
        Assert.Equal(8, Module1.LoginWithLicence(1, C("1234563218"), C("podpis"), &result));
        Assert.Equal(8, Module1.LoginWithDataSharingKey(1, C("1234563218"), C("klucz"), C("1234563218"), C("podpis"), &result));
    }

    /// <summary>
    /// GetLastException and GetLastWebException hand back what the last call failed with.
    /// </summary>
    [Fact]
    public void ErrorsAreReported()
    {
        sbyte* message = Buffer(255);
        // With nothing failed since the constructor's successful login, there is no exception to
        // hand back, and the call returns 3.
        Assert.Equal(3, Module1.GetLastException(message));
        // The folder "none" does not exist, so writing the file fails. The call returns 1 and the
        // message names the path.
        Assert.Equal(1, Module1.GetLedgerEntries(C(Path.Combine(folder, "none", "entries.json")), C("2026-01-01"), C("2026-12-31")));
        Assert.Equal(0, Module1.GetLastException(message));
        Assert.Contains("none", new string(message));

        // Nothing listens on this new port, so the login fails before any HTTP response arrives.
        // It returns 4 with a message, but there is no status code, so
        // GetLastWebExceptionStatusCode returns 1.
        System.Environment.SetEnvironmentVariable("MK_PORTAL_TEST", "http://127.0.0.1:" + FreePort() + "/");
        int result = 0;
        Assert.Equal(4, Module1.LoginWithUserName(1, C("anna.nowak"), C("Ksiegowa2026"), &result));
        Assert.NotEqual("", LastWebException());
        Assert.Equal(1, Module1.GetLastWebExceptionStatusCode(&result));
    }

    /// <summary>
    /// An upload hands back the SHA-256 of the file, and a download of it writes the same bytes.
    /// </summary>
    [Fact]
    public void BinaryData()
    {
        string upload = PathOf("faktura.pdf");
        // The bytes include 0 and 255, so any text conversion on the way would alter the round
        // trip.
        File.WriteAllBytes(upload, new byte[] { 37, 80, 68, 70, 0, 255, 1 });
        // 65 is the 64 hex digits of a SHA-256 plus the terminator.
        sbyte* hash = Buffer(65);
        Assert.Equal(0, Module1.PostBinaryData(C(upload), hash));
        Assert.Equal(Sha256(upload), new string(hash));

        string download = PathOf("pobrana.pdf");
        // The same buffer, now holding the hash, serves as the input that names the download.
        Assert.Equal(0, Module1.GetBinaryData(C(download), hash));
        Assert.Equal(File.ReadAllBytes(upload), File.ReadAllBytes(download));
    }

    /// <summary>
    /// The entries of a range, and one entry, are written to files.
    /// </summary>
    [Fact]
    public void LedgerEntries()
    {
        string entries = PathOf("entries.json");
        // The portal compares dates as ordinal strings, so both ends of the range are included.
        Assert.Equal(0, Module1.GetLedgerEntries(C(entries), C("2026-01-05"), C("2026-01-28")));
        Assert.Equal(new[] { "LE-2026-0001", "LE-2026-0002", "LE-2026-0003" }, JArray.Parse(File.ReadAllText(entries)).Select(item => (string)item["uid"]));

        string entry = PathOf("entry.json");
        Assert.Equal(0, Module1.GetLedgerEntry(C(entry), C("LE-2026-0004")));
        Assert.Equal("2026-02-03", (string)JObject.Parse(File.ReadAllText(entry))["date"]);
    }

    /// <summary>
    /// A patch is held; an unknown entry answers 3, a removed one 9.
    /// </summary>
    [Fact]
    public void PatchLedgerEntry()
    {
        Assert.Equal(0, Module1.PatchLedgerEntry(C("LE-2026-0001"), C("{\"description\":\"Sprzedaż usług\"}")));
        Assert.Equal("Sprzedaż usług", (string)Find("ledger-entries", "LE-2026-0001")["description"]);
        Assert.Equal(3, Module1.PatchLedgerEntry(C("LE-9999"), C("{}")));
        Assert.Equal(9, Module1.PatchLedgerEntry(C("LE-2026-0003"), C("{}")));
    }

    /// <summary>
    /// Binary data added to or put on an entry shows in the entry.
    /// </summary>
    [Fact]
    public void LedgerEntryBinaryData()
    {
        string scan = PathOf("skan.png");
        File.WriteAllText(scan, "skan");
        // The portal does not check that "abc123" is stored binary data. Single() below holds only
        // if the seeded entry had no file yet.
        Assert.Equal(0, Module1.AddLedgerEntriesBinaryData(C("LE-2026-0002"), C("umowa.pdf"), C("abc123")));
        string entry = PathOf("entry.json");
        Assert.Equal(0, Module1.GetLedgerEntry(C(entry), C("LE-2026-0002")));
        Assert.Equal("abc123", (string)JObject.Parse(File.ReadAllText(entry))["binaryData"].Single()["hash"]);

        // PUT replaces the whole list with one file, named after the uploaded path's file name.
        Assert.Equal(0, Module1.PutLedgerEntryBinaryData(C("LE-2026-0002"), C(scan)));
        Assert.Equal(0, Module1.GetLedgerEntry(C(entry), C("LE-2026-0002")));
        JToken file = JObject.Parse(File.ReadAllText(entry))["binaryData"].Single();
        Assert.Equal("skan.png", (string)file["fileName"]);
        Assert.Equal(Sha256(scan), (string)file["hash"]);
    }

    /// <summary>
    /// The documents of a range are written, and a patch is held or answers 3.
    /// </summary>
    [Fact]
    public void Documents()
    {
        string documents = PathOf("documents.json");
        Assert.Equal(0, Module1.GetDocuments(C(documents), C("2026-02-01"), C("2026-02-28")));
        Assert.Equal("DOC-2026-0002", (string)JArray.Parse(File.ReadAllText(documents)).Single()["uid"]);
        Assert.Equal(0, Module1.PatchDocument(C("DOC-2026-0001"), C("{\"total\":1500.00}")));
        Assert.Equal(1500m, (decimal)Find("documents", "DOC-2026-0001")["total"]);
        Assert.Equal(3, Module1.PatchDocument(C("DOC-9999"), C("{}")));
    }

    /// <summary>
    /// A result is held with its value in złoty and its file, and a month is emptied.
    /// </summary>
    [Fact]
    public void LedgerResults()
    {
        string report = PathOf("pit.pdf");
        File.WriteAllText(report, "PIT");
        // The value is passed in cents: 123456 is held as 1234.56.
        Assert.Equal(0, Module1.PostLedgerResult(2026, 1, C("Dochód"), C("styczeń"), C("PIT"), C("1"), 123456, C(report)));
        JToken result = portal.Data["ledger-results"]["2026/1"].Single();
        Assert.Equal(1234.56m, (decimal)result["value"]);
        Assert.Equal(Sha256(report), (string)result["hash"]);

        // DELETE replaces the month with an empty array, so the month stays present.
        Assert.Equal(0, Module1.DeleteLedgerResults(2026, 1));
        Assert.Empty(portal.Data["ledger-results"]["2026/1"]);
    }

    /// <summary>
    /// The yearly records take a patch for 2026 and answer 3 for a year without one.
    /// </summary>
    [Fact]
    public void YearlyRecords()
    {
        Assert.Equal(0, Module1.PatchCompanySetting(2026, C("{\"vatPayer\":false}")));
        Assert.Equal(0, Module1.PatchNaturalPerson(2026, C("{\"lastName\":\"Kowalska\"}")));
        Assert.Equal(0, Module1.PatchNaturalPersonSocialInsurance(2026, C("{\"sicknessInsurance\":true}")));
        Assert.False((bool)portal.Data["company-settings"]["2026"]["vatPayer"]);
        Assert.Equal("Kowalska", (string)portal.Data["natural-person"]["2026"]["lastName"]);
        Assert.True((bool)portal.Data["natural-person-social-insurance"]["2026"]["sicknessInsurance"]);

        // The seed has no 2025 records, so the portal answers 404, which each call returns as 3.
        Assert.Equal(3, Module1.PatchCompanySetting(2025, C("{}")));
        Assert.Equal(3, Module1.PatchNaturalPerson(2025, C("{}")));
        Assert.Equal(3, Module1.PatchNaturalPersonSocialInsurance(2025, C("{}")));
    }

    /// <summary>
    /// Accounts are listed, added once, patched and deleted once.
    /// </summary>
    [Fact]
    public void LedgerAccounts()
    {
        string accounts = PathOf("accounts.json");
        Assert.Equal(0, Module1.GetLedgerAccounts(2026, C(accounts)));
        Assert.Equal(3, JArray.Parse(File.ReadAllText(accounts)).Count);

        Assert.Equal(0, Module1.AddLedgerAccount(2026, C("{\"number\":400,\"name\":\"Koszty\"}")));
        // A second account with number 400 is answered 409, which returns 3.
        Assert.Equal(3, Module1.AddLedgerAccount(2026, C("{\"number\":400,\"name\":\"Inne\"}")));
        Assert.Equal(0, Module1.PatchLedgerAccount(2026, 400, C("{\"name\":\"Koszty rodzajowe\"}")));
        Assert.Equal(0, Module1.GetLedgerAccounts(2026, C(accounts)));
        // Last() works because the portal appends a new account at the end of the year's list.
        Assert.Equal("Koszty rodzajowe", (string)JArray.Parse(File.ReadAllText(accounts)).Last()["name"]);

        Assert.Equal(0, Module1.DeleteLedgerAccount(2026, 400));
        // The account is gone after the first delete, so the portal answers 404.
        Assert.Equal(3, Module1.DeleteLedgerAccount(2026, 400));
    }

    /// <summary>
    /// The archive is missing, checked in, checked out, then locked for another user.
    /// </summary>
    [Fact]
    public void CompanyArchive()
    {
        string archive = PathOf("archiwum.zip");
        // The seed holds no archive, so checkout is answered 404 and returns 7.
        Assert.Equal(7, Module1.CompanyArchiveCheckout(C(archive)));

        File.WriteAllText(archive, "archiwum firmy");
        sbyte* hash = Buffer(65);
        Assert.Equal(0, Module1.PostBinaryData(C(archive), hash));
        Assert.Equal(0, Module1.CompanyArchiveCheckin(hash, 1));
        // The file is deleted so that the read below proves the checkout wrote it.
        File.Delete(archive);
        // This checkout locks the archive to anna.nowak.
        Assert.Equal(0, Module1.CompanyArchiveCheckout(C(archive)));
        Assert.Equal("archiwum firmy", File.ReadAllText(archive));

        Assert.Equal(1, Login("jan.kowalski", "Biuro2026"));
        // Signing in as jan.kowalski replaces the session. The lock still names anna.nowak, so the
        // portal answers 423 and the call returns 6.
        Assert.Equal(6, Module1.CompanyArchiveCheckout(C(archive)));
    }

    /// <summary>
    /// A backup is held with its email and phone.
    /// </summary>
    [Fact]
    public void BackupArchive()
    {
        string backup = PathOf("kopia.zip");
        File.WriteAllText(backup, "kopia");
        Assert.Equal(0, Module1.AddBackupArchive(C(backup), C("anna@example.com"), C("+48 600 100 200")));
        JToken held = portal.Data["backup-archives"].Single();
        Assert.Equal("anna@example.com", (string)held["email"]);
        Assert.Equal("+48 600 100 200", (string)held["phone"]);
        Assert.Equal(Sha256(backup), (string)held["hash"]);
    }

    /// <summary>
    /// Amounts are exported in cents, a large one exactly and a negative one rounded to the nearest cent.
    /// </summary>
    [Fact]
    public void AmountsAreExportedInCents()
    {
        int cents = 0;
        Module1.ExportAmount(999999.99m, &cents);
        // 999999.99 × 100 = 99999999, exactly.
        Assert.Equal(99999999, cents);
        Module1.ExportAmount(-1.234m, &cents);
        // -1.234 × 100 = -123.4, which rounds to -123. The float overload below gives the same.
        Assert.Equal(-123, cents);
        Module1.ExportAmount(-1.234f, &cents);
        Assert.Equal(-123, cents);
    }

    /// <summary>
    /// Signs in to the test portal as the host does and returns the result.
    /// </summary>
    private static int Login(string userName, string password)
    {
        int result = -1;
        // Environment 1 is Test, the portal at MK_PORTAL_TEST.
        Assert.Equal(0, Module1.LoginWithUserName(1, C(userName), C(password), &result));
        return result;
    }

    /// <summary>
    /// The message that GetLastWebException hands back.
    /// </summary>
    private static string LastWebException()
    {
        sbyte* message = Buffer(255);
        Assert.Equal(0, Module1.GetLastWebException(message));
        // Trim drops any padding spaces of the buffer that the message leaves.
        return new string(message).Trim();
    }

    /// <summary>
    /// A C string of the host's, left for the test process to free.
    /// </summary>
    private static sbyte* C(string text)
    {
        return (sbyte*)Marshal.StringToHGlobalAnsi(text);
    }

    /// <summary>
    /// An output buffer as the host hands it: spaces and a terminator.
    /// </summary>
    private static sbyte* Buffer(int length)
    {
        return C(new string(' ', length));
    }

    /// <summary>
    /// A path in this test's folder.
    /// </summary>
    private string PathOf(string name)
    {
        return Path.Combine(folder, name);
    }

    /// <summary>
    /// The item of a collection of the portal with a uid.
    /// </summary>
    private JToken Find(string collection, string uid)
    {
        // Single throws when the uid is absent or repeated, so a bad uid fails the test here.
        return portal.Data[collection].Single(item => (string)item["uid"] == uid);
    }

    /// <summary>
    /// The lower-case hex SHA-256 of a file.
    /// </summary>
    private static string Sha256(string path)
    {
        using (SHA256 sha = SHA256.Create())
        {
            return string.Concat(sha.ComputeHash(File.ReadAllBytes(path)).Select(b => b.ToString("x2")));
        }
    }

    /// <summary>
    /// A loopback port that nothing listens on.
    /// </summary>
    private static int FreePort()
    {
        // Port 0 lets the system pick a free port. Stopping the listener leaves the port unused,
        // either for a portal to bind or, as in ErrorsAreReported, with nothing listening on it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
