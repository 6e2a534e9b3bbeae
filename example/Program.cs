using System;
using System.IO;
using System.Text;

/// <summary>
/// Calls Module1 as the desktop accounting program does: C strings, buffers filled with spaces, int pointers.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Runs the calls: `Example.exe userName password from to fileToUpload`, with MK_PORTAL_TEST set.
    /// </summary>
    private static unsafe int Main(string[] args)
    {
        if (args.Length != 5)
        {
            Console.WriteLine("usage: Example.exe userName password from to fileToUpload");
            return 2;
        }
        int result = 0;
        fixed (sbyte* userName = CString(args[0]), password = CString(args[1]))
        {
            Report("LoginWithUserName", Module1.LoginWithUserName(1, userName, password, &result));
            Console.WriteLine("  result: " + result);
        }
        if (result != 1)
        {
            return 1;
        }
        string entriesFile = Path.GetTempFileName();
        fixed (sbyte* fileName = CString(entriesFile), from = CString(args[2]), to = CString(args[3]))
        {
            if (Report("GetLedgerEntries", Module1.GetLedgerEntries(fileName, from, to)) != 0)
            {
                return 1;
            }
        }
        string entries = File.ReadAllText(entriesFile);
        Console.WriteLine("  " + entries);
        string uid = Newtonsoft.Json.Linq.JArray.Parse(entries)[0]["uid"].ToString();
        fixed (sbyte* entryUid = CString(uid), content = CString("{\"description\":\"Sprawdzone przez Example\"}"))
        {
            Report("PatchLedgerEntry " + uid, Module1.PatchLedgerEntry(entryUid, content));
        }
        sbyte[] hash = Buffer(65);
        fixed (sbyte* fileName = CString(args[4]), hashBuffer = hash)
        {
            Report("PostBinaryData", Module1.PostBinaryData(fileName, hashBuffer));
            Console.WriteLine("  hash: " + new string(hashBuffer));
        }
        Report("Logout", Module1.Logout(&result));
        Console.WriteLine("  result: " + result);
        File.Delete(entriesFile);
        return 0;
    }

    /// <summary>
    /// Prints a return code, and after a 4 the message of GetLastWebException; returns the code.
    /// </summary>
    private static unsafe int Report(string function, int code)
    {
        Console.WriteLine(function + ": " + code);
        if (code == 4)
        {
            sbyte[] message = Buffer(255);
            fixed (sbyte* messageBuffer = message)
            {
                Module1.GetLastWebException(messageBuffer);
                Console.WriteLine("  " + new string(messageBuffer).TrimEnd());
            }
        }
        return code;
    }

    /// <summary>
    /// A C string: the text's bytes and a terminator.
    /// </summary>
    private static sbyte[] CString(string text)
    {
        return (sbyte[])(Array)Encoding.Default.GetBytes(text + "\0");
    }

    /// <summary>
    /// An output buffer of a length, filled with spaces and terminated, as the host hands it.
    /// </summary>
    private static sbyte[] Buffer(int length)
    {
        return CString(new string(' ', length));
    }
}
