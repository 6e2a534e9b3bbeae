using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

// ReSharper disable InconsistentNaming
// ReSharper disable RedundantAssignment
// ReSharper disable ConvertIfStatementToConditionalTernaryExpression
// ReSharper disable once CheckNamespace
internal class Module1
{
    #region strcpy_s

    /// <summary>
    /// The strcpy_s.
    /// </summary>
    /// <param name="destination">
    /// The destination.
    /// </param>
    /// <param name="destinationSize">
    /// The destination size.
    /// </param>
    /// <param name="source">
    /// The source.
    /// </param>
    /// <returns>
    /// The strcpy_s.
    /// </returns>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int strcpy_s(
        sbyte* destination,
        uint destinationSize,
        sbyte* source);

    #endregion

    #region ExportString

    /// <summary>
    /// The export string.
    /// </summary>
    /// <param name="value">
    /// The string.
    /// </param>
    /// <param name="stringDestination">
    /// The string destination.
    /// </param>
    internal static unsafe void ExportString(string value, sbyte* stringDestination)
    {
        // A null or empty value leaves the destination untouched, so the buffer keeps whatever
        // filler the caller wrote into it.
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        // Every exception is swallowed here. The caller gets no sign that nothing was written, and
        // no caller in this class learns of it through a return code.
        try
        {
            // StringToHGlobalAnsi converts the text with the system ANSI code page into unmanaged
            // memory. That memory must be released with FreeHGlobal, which the finally below does,
            // so it is freed even when the copy throws.
            IntPtr importStringNative = Marshal.StringToHGlobalAnsi(value);
            try
            {
                sbyte* dest = stringDestination;
                // The size passed to strcpy_s is the count of non-zero bytes before the first zero
                // byte. The caller must fill the buffer with non-zero filler up to its usable end
                // and then put a zero after it. Five spaces followed by a zero give a size of 5.
                // strcpy_s needs room for the terminator, so at most 4 bytes of text fit.
                while (*dest != 0)
                {
                    dest++;
                }
                // A destination whose first byte is zero gives a size of 0. The text then never
                // lands in the buffer, and this method still returns normally.
                strcpy_s(stringDestination, (uint)(dest - stringDestination), (sbyte*)importStringNative);
            }
            finally
            {
                Marshal.FreeHGlobal(importStringNative);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The export string.
    /// </summary>
    /// <param name="value">
    /// The string.
    /// </param>
    /// <param name="stringDestination">
    /// The string destination.
    /// </param>
    /// <param name="maxLength">
    /// The max length.
    /// </param>
    internal static unsafe void ExportString(string value, sbyte* stringDestination, int maxLength)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        try
        {
            // The text is cut to maxLength - 1 characters so one place stays for the terminator.
            // With maxLength 10, a 12-character value keeps its first 9. The limit counts
            // characters, not the bytes the ANSI conversion produces. A maxLength of 0 or less
            // makes Substring throw, and the catch below swallows that, so nothing is written.
            if (value.Length >= maxLength)
            {
                value = value.Substring(0, maxLength - 1);
            }
            IntPtr importStringNative = Marshal.StringToHGlobalAnsi(value);
            try
            {
                // As in the overload above, the size comes from the run of non-zero bytes in the
                // destination. It applies on top of maxLength, and the smaller of the two decides.
                sbyte* dest = stringDestination;
                while (*dest != 0)
                {
                    dest++;
                }
                strcpy_s(stringDestination, (uint)(dest - stringDestination), (sbyte*)importStringNative);
            }
            finally
            {
                Marshal.FreeHGlobal(importStringNative);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The export long.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="valueDestination">
    /// The value destination.
    /// </param>
    internal static unsafe void ExportLong(int value, int* valueDestination)
    {
        *valueDestination = value;
    }

    /// <summary>
    /// The export int.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="valueDestination">
    /// The value destination.
    /// </param>
    internal static unsafe void ExportInt(int value, int* valueDestination)
    {
        *valueDestination = value;
    }

    /// <summary>
    /// The export amount.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="valueDestination">
    /// The value destination.
    /// </param>
    internal static unsafe void ExportAmount(float value, int* valueDestination)
    {
        *valueDestination = (int)Math.Round(value * 100.0, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// The export amount.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="valueDestination">
    /// The value destination.
    /// </param>
    internal static unsafe void ExportAmount(decimal value, int* valueDestination)
    {
        *valueDestination = (int)Math.Round(value * 100m, MidpointRounding.AwayFromZero);
    }

    #endregion

    #region GetLastException

    /// <summary>
    /// The get last exception.
    /// </summary>
    /// <param name="message">
    /// The message.
    /// </param>
    /// <returns>
    /// The get last exception.
    /// </returns>
    internal static unsafe int GetLastException(sbyte* message)
    {
        try
        {
            // 3 means no exception was kept since the last call cleared both slots. That includes
            // calls that ended with 8, 4 or a success.
            if (Globals.lastException == null)
            {
                return 3;
            }
            // NotImplementedException is reported with a fixed Polish text instead of its own
            // message.
            if (Globals.lastException is NotImplementedException)
            {
                ExportString("Operacja nie jest obsługiwana", message);
            }
            else
            {
                ExportString(Globals.lastException.Message, message);
            }

            // ExportString swallows its own failures, so 0 does not prove that anything reached
            // the buffer. The buffer must carry non-zero filler as ExportString requires.
            return 0;
        }
        catch (Exception)
        {
            return 1;
        }
    }

    #endregion

    #region GetLastWebException

    /// <summary>
    /// The get last web exception.
    /// </summary>
    /// <param name="message">
    /// The message.
    /// </param>
    /// <returns>
    /// The get last web exception.
    /// </returns>
    internal static unsafe int GetLastWebException(sbyte* message)
    {
        try
        {
            // Same codes as GetLastException: 3 when nothing was kept, 0 after export, 1 on
            // failure.
            if (Globals.lastWebException == null)
            {
                return 3;
            }
            ExportString(Globals.lastWebException.Message, message);
            return 0;
        }
        catch (Exception)
        {
            return 1;
        }
    }

    #endregion

    #region GetLastWebExceptionStatusCode

    /// <summary>
    /// The get last web exception status code.
    /// </summary>
    /// <param name="statusCode">
    /// The status code.
    /// </param>
    /// <returns>
    /// The get last web exception status code.
    /// </returns>
    internal static unsafe int GetLastWebExceptionStatusCode(int* statusCode)
    {
        // A WebException without a response, or with one that is not an HttpWebResponse, makes the
        // cast below throw. The call then returns 1 and leaves statusCode unchanged.
        try
        {
            // 3 also follows a call that ended with 8, because the 402 response is never stored.
            if (Globals.lastWebException == null)
            {
                return 3;
            }
            *statusCode = (int)((HttpWebResponse)Globals.lastWebException.Response).StatusCode;
            return 0;
        }
        catch (Exception)
        {
            return 1;
        }
    }

    #endregion

    #region LoginWithDataSharingKey

    /// <summary>
    /// The login with data sharing key.
    /// </summary>
    /// <param name="environment">
    /// The environment.
    /// </param>
    /// <param name="companyNip">
    /// The company NIP.
    /// </param>
    /// <param name="key">
    /// The key.
    /// </param>
    /// <param name="nip">
    /// The nip.
    /// </param>
    /// <param name="signature">
    /// The signature.
    /// </param>
    /// <param name="result">
    /// The result.
    /// </param>
    /// <returns>
    /// The login with data sharing key.
    /// </returns>
    internal static unsafe int LoginWithDataSharingKey(
        int environment,
        sbyte* companyNip,
        sbyte* key,
        sbyte* nip,
        sbyte* signature,
        int* result)
    {
        // Both slots are cleared first so that GetLastException and GetLastWebException describe
        // only this call. Return codes: 0 means the call finished and *result holds 1 for success
        // or 0 for refusal. 8 means HTTP 402, 4 means another WebException kept in
        // lastWebException, and 1 means any other exception kept in lastException.
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // A new client replaces Instance before the login is tried. A refused or failed login
            // therefore still discards the previous client, and every later call uses this one.
            Globals.Instance = new WeldeRia.MK.Portal.PortalApi();
            if (!Globals.Instance.LoginWithDataSharingKey(
                (WeldeRia.MK.Portal.Environment)environment,
                new string(companyNip),
                new string(key),
                new string(nip),
                new string(signature)))
            {
                *result = 0;
                return 0;
            }

            *result = 1;
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                // 402 Payment Required returns 8 before the exception is stored. A following
                // GetLastWebException therefore returns 3, not the message.
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            // A WebException that carries no HTTP response, such as a timeout or a name resolution
            // failure, also ends here with 4.
            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region LoginWithLicence

    /// <summary>
    /// The login with licence.
    /// </summary>
    /// <param name="environment">
    /// The environment.
    /// </param>
    /// <param name="nip">
    /// The nip.
    /// </param>
    /// <param name="signature">
    /// The signature.
    /// </param>
    /// <param name="result">
    /// The result.
    /// </param>
    /// <returns>
    /// The login with licence.
    /// </returns>
    internal static unsafe int LoginWithLicence(int environment, sbyte* nip, sbyte* signature, int* result)
    {
        // Same clearing and return codes as LoginWithDataSharingKey.
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // Replaces Instance before the login is tried, as LoginWithDataSharingKey does.
            Globals.Instance = new WeldeRia.MK.Portal.PortalApi();
            if (!Globals.Instance.LoginWithLicence(
                (WeldeRia.MK.Portal.Environment)environment,
                new string(nip),
                new string(signature)))
            {
                *result = 0;
                return 0;
            }

            *result = 1;
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                // 402 returns 8 without storing the exception, as in the other calls.
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region LoginWithUserName

    /// <summary>
    /// The login with user name.
    /// </summary>
    /// <param name="environment">
    /// The environment.
    /// </param>
    /// <param name="userName">
    /// The user name.
    /// </param>
    /// <param name="password">
    /// The password.
    /// </param>
    /// <param name="result">
    /// The result.
    /// </param>
    /// <returns>
    /// The login with user name.
    /// </returns>
    internal static unsafe int LoginWithUserName(int environment, sbyte* userName, sbyte* password, int* result)
    {
        // Same clearing and return codes as LoginWithDataSharingKey.
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // Replaces Instance before the login is tried, so a failed attempt leaves no usable
            // previous client.
            Globals.Instance = new WeldeRia.MK.Portal.PortalApi();
            if (!Globals.Instance.LoginWithUserName(
                (WeldeRia.MK.Portal.Environment)environment,
                new string(userName),
                new string(password)))
            {
                *result = 0;
                return 0;
            }

            *result = 1;
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                // 402 returns 8 without storing the exception.
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region Logout

    /// <summary>
    /// The logout.
    /// </summary>
    /// <param name="result">
    /// The result.
    /// </param>
    /// <returns>
    /// The logout.
    /// </returns>
    internal static unsafe int Logout(int* result)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // Instance stays null until some login has run. The resulting NullReferenceException
            // reaches the general catch, so the call returns 1 and keeps the exception for
            // GetLastException.
            if (!Globals.Instance.Logout())
            {
                *result = 0;
                return 0;
            }

            *result = 1;
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region AddLedgerEntriesBinaryData

    /// <summary>
    /// The add ledger entries binary data.
    /// </summary>
    /// <param name="uid">
    /// The uid.
    /// </param>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    /// <param name="hash">
    /// The hash.
    /// </param>
    /// <returns>
    /// The add ledger entries binary data.
    /// </returns>
    internal static unsafe int AddLedgerEntriesBinaryData(sbyte* uid, sbyte* fileName, sbyte* hash)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // Like every call below, this needs a prior login to have set Instance, otherwise it
            // returns 1. Only an exception yields a code other than 0.
            Globals.Instance.AddLedgerEntriesBinaryData(new string(uid), new string(fileName), new string(hash));
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region GetBinaryData

    /// <summary>
    /// The get binary data.
    /// </summary>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    /// <param name="hash">
    /// The hash.
    /// </param>
    /// <returns>
    /// The get binary data.
    /// </returns>
    internal static unsafe int GetBinaryData(sbyte* fileName, sbyte* hash)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // Only an exception yields a code other than 0. Whatever GetBinaryData reports
            // otherwise is not passed on.
            Globals.Instance.GetBinaryData(new string(fileName), new string(hash));
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region PostBinaryData

    /// <summary>
    /// The post binary data.
    /// </summary>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    /// <param name="hash">
    /// The hash.
    /// </param>
    /// <returns>
    /// The post binary data.
    /// </returns>
    internal static unsafe int PostBinaryData(sbyte* fileName, sbyte* hash)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            var result = Globals.Instance.PostBinaryData(new string(fileName));
            // The result goes through ExportString, so the hash buffer must carry non-zero filler
            // long enough for it. A null or empty result leaves the buffer untouched while the
            // call still returns 0.
            ExportString(result, hash);
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region GetLedgerEntry

    /// <summary>
    /// The get ledger entry.
    /// </summary>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    /// <param name="uid">
    /// The uid.
    /// </param>
    /// <returns>
    /// The get ledger entry.
    /// </returns>
    internal static unsafe int GetLedgerEntry(sbyte* fileName, sbyte* uid)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // Only an exception yields a code other than 0.
            Globals.Instance.GetLedgerEntry(new string(fileName), new string(uid));
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region GetLedgerEntries

    /// <summary>
    /// The get ledger entries.
    /// </summary>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    /// <param name="from">
    /// The from.
    /// </param>
    /// <param name="to">
    /// The to.
    /// </param>
    /// <returns>
    /// The get ledger entries.
    /// </returns>
    internal static unsafe int GetLedgerEntries(sbyte* fileName, sbyte* from, sbyte* to)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // from and to are passed on as text, with no parsing or checking here.
            Globals.Instance.GetLedgerEntries(new string(fileName), new string(from), new string(to));
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region PatchLedgerEntry

    /// <summary>
    /// The patch ledger entry.
    /// </summary>
    /// <param name="uid">
    /// The uid.
    /// </param>
    /// <param name="content">
    /// The content.
    /// </param>
    /// <returns>
    /// The patch ledger entry.
    /// </returns>
    internal static unsafe int PatchLedgerEntry(sbyte* uid, sbyte* content)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // ref needs a definitely assigned variable. If the patch never sets it, false stands
            // and the call reports 0.
            bool isRemoved = false;
            // A false return from the patch gives 3, and isRemoved is then not looked at.
            if (!Globals.Instance.PatchLedgerEntry(new string(uid), new string(content), ref isRemoved))
            {
                return 3;
            }
            if (!isRemoved)
            {
                return 0;
            }
            // 9 means the patch succeeded and the entry was reported as removed. 0 means it
            // succeeded without removal.
            return 9;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region PutLedgerEntryBinaryData

    /// <summary>
    /// The put ledger entry binary data.
    /// </summary>
    /// <param name="uid">
    /// The uid.
    /// </param>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    /// <returns>
    /// The put ledger entry binary data.
    /// </returns>
    internal static unsafe int PutLedgerEntryBinaryData(sbyte* uid, sbyte* fileName)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // Only an exception yields a code other than 0.
            Globals.Instance.PutLedgerEntryBinaryData(new string(uid), new string(fileName));
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region GetDocuments

    /// <summary>
    /// The get documents.
    /// </summary>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    /// <param name="from">
    /// The from.
    /// </param>
    /// <param name="to">
    /// The to.
    /// </param>
    /// <returns>
    /// The get documents.
    /// </returns>
    internal static unsafe int GetDocuments(sbyte* fileName, sbyte* from, sbyte* to)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // from and to are passed on as text, with no parsing or checking here.
            Globals.Instance.GetDocuments(new string(fileName), new string(from), new string(to));
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region PatchDocument

    /// <summary>
    /// The patch document.
    /// </summary>
    /// <param name="uid">
    /// The uid.
    /// </param>
    /// <param name="content">
    /// The content.
    /// </param>
    /// <returns>
    /// The patch document.
    /// </returns>
    internal static unsafe int PatchDocument(sbyte* uid, sbyte* content)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // False from the portal gives 3, the same code the other patch calls use.
            if (!Globals.Instance.PatchDocument(new string(uid), new string(content)))
            {
                return 3;
            }

            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region PostLedgerResult

    /// <summary>
    /// The post ledger result.
    /// </summary>
    /// <param name="year">
    /// The year.
    /// </param>
    /// <param name="month">
    /// The month.
    /// </param>
    /// <param name="name">
    /// The name.
    /// </param>
    /// <param name="remarks">
    /// The remarks.
    /// </param>
    /// <param name="code">
    /// The code.
    /// </param>
    /// <param name="subCode">
    /// The sub code.
    /// </param>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <param name="filePath">
    /// The file path.
    /// </param>
    /// <returns>
    /// The post ledger result.
    /// </returns>
    internal static unsafe int PostLedgerResult(
        int year,
        int month,
        sbyte* name,
        sbyte* remarks,
        sbyte* code,
        sbyte* subCode,
        int value,
        sbyte* filePath)
    {
        // The host passes amounts in hundredths, the reverse of ExportAmount. A value of 12345
        // becomes 123.45m. Decimal division by 100 is exact for every int, so no rounding happens
        // on this side.
        const int multiplier = 100;
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            Globals.Instance.PostLedgerResult(
                year,
                month,
                new string(name),
                new string(remarks),
                new string(code),
                new string(subCode),
                value / (decimal)multiplier,
                new string(filePath));
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region DeleteLedgerResults

    /// <summary>
    /// The delete ledger results.
    /// </summary>
    /// <param name="year">
    /// The year.
    /// </param>
    /// <param name="month">
    /// The month.
    /// </param>
    /// <returns>
    /// The delete ledger results.
    /// </returns>
    internal static int DeleteLedgerResults(int year, int month)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // Only an exception yields a code other than 0. The month and year are passed on
            // without range checks.
            Globals.Instance.DeleteLedgerResults(year, month);
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region PatchCompanySetting

    /// <summary>
    /// The patch company setting.
    /// </summary>
    /// <param name="year">
    /// The year.
    /// </param>
    /// <param name="content">
    /// The content.
    /// </param>
    /// <returns>
    /// The patch company setting.
    /// </returns>
    internal static unsafe int PatchCompanySetting(int year, sbyte* content)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // False from the portal gives 3.
            if (!Globals.Instance.PatchCompanySetting(year, new string(content)))
            {
                return 3;
            }

            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region PatchNaturalPerson

    /// <summary>
    /// The patch natural person.
    /// </summary>
    /// <param name="year">
    /// The year.
    /// </param>
    /// <param name="content">
    /// The content.
    /// </param>
    /// <returns>
    /// The patch natural person.
    /// </returns>
    internal static unsafe int PatchNaturalPerson(int year, sbyte* content)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // False from the portal gives 3.
            if (!Globals.Instance.PatchNaturalPerson(year, new string(content)))
            {
                return 3;
            }

            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region PatchNaturalPersonSocialInsurance

    /// <summary>
    /// The patch natural person social insurance.
    /// </summary>
    /// <param name="year">
    /// The year.
    /// </param>
    /// <param name="content">
    /// The content.
    /// </param>
    /// <returns>
    /// The patch natural person social insurance.
    /// </returns>
    internal static unsafe int PatchNaturalPersonSocialInsurance(int year, sbyte* content)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // False from the portal gives 3.
            if (!Globals.Instance.PatchNaturalPersonSocialInsurance(year, new string(content)))
            {
                return 3;
            }

            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region GetLedgerAccounts

    /// <summary>
    /// The get ledger accounts.
    /// </summary>
    /// <param name="year">
    /// The year.
    /// </param>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    /// <returns>
    /// The get ledger accounts.
    /// </returns>
    internal static unsafe int GetLedgerAccounts(int year, sbyte* fileName)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // Only an exception yields a code other than 0.
            Globals.Instance.GetLedgerAccounts(year, new string(fileName));
            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region AddLedgerAccount

    /// <summary>
    /// The add ledger account.
    /// </summary>
    /// <param name="year">
    /// The year.
    /// </param>
    /// <param name="content">
    /// The content.
    /// </param>
    /// <returns>
    /// The add ledger account.
    /// </returns>
    internal static unsafe int AddLedgerAccount(int year, sbyte* content)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // False from the portal gives 3.
            if (!Globals.Instance.AddLedgerAccount(year, new string(content)))
            {
                return 3;
            }

            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region PatchLedgerAccount

    /// <summary>
    /// The patch ledger account.
    /// </summary>
    /// <param name="year">
    /// The year.
    /// </param>
    /// <param name="number">
    /// The number.
    /// </param>
    /// <param name="content">
    /// The content.
    /// </param>
    /// <returns>
    /// The patch ledger account.
    /// </returns>
    internal static unsafe int PatchLedgerAccount(int year, int number, sbyte* content)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // False from the portal gives 3. number is passed on without range checks.
            if (!Globals.Instance.PatchLedgerAccount(year, number, new string(content)))
            {
                return 3;
            }

            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region DeleteLedgerAccount

    /// <summary>
    /// The delete ledger account.
    /// </summary>
    /// <param name="year">
    /// The year.
    /// </param>
    /// <param name="number">
    /// The number.
    /// </param>
    /// <returns>
    /// The delete ledger account.
    /// </returns>
    internal static int DeleteLedgerAccount(int year, int number)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // False from the portal gives 3.
            if (!Globals.Instance.DeleteLedgerAccount(year, number))
            {
                return 3;
            }

            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region CompanyArchiveCheckout

    /// <summary>
    /// The company archive checkout.
    /// </summary>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    /// <returns>
    /// The company archive checkout.
    /// </returns>
    internal static unsafe int CompanyArchiveCheckout(sbyte* fileName)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            WeldeRia.MK.Portal.CheckoutResult checkoutResult = Globals.Instance.CompanyArchiveCheckout(new string(fileName));
            // Checkout outcomes map to 0 for Success, 3 for Forbidden, 6 for Locked and 7 for
            // Error. These share the numbering with the web and exception codes 4, 8 and 1, so
            // each number means one thing across the class.
            switch (checkoutResult)
            {
                case WeldeRia.MK.Portal.CheckoutResult.Success:
                {
                    return 0;
                }

                case WeldeRia.MK.Portal.CheckoutResult.Forbidden:
                {
                    return 3;
                }

                case WeldeRia.MK.Portal.CheckoutResult.Locked:
                {
                    return 6;
                }

                case WeldeRia.MK.Portal.CheckoutResult.Error:
                {
                    return 7;
                }

                // Any CheckoutResult value other than the four listed gives 5.
                default:
                {
                    return 5;
                }
            }
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region CompanyArchiveCheckin

    /// <summary>
    /// The company archive checkin.
    /// </summary>
    /// <param name="hash">
    /// The hash.
    /// </param>
    /// <param name="release">
    /// The release.
    /// </param>
    /// <returns>
    /// The company archive checkin.
    /// </returns>
    internal static unsafe int CompanyArchiveCheckin(sbyte* hash, int release)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // Any non-zero release counts as true. False from the checkin gives 7, the same code
            // as CheckoutResult.Error in CompanyArchiveCheckout.
            if (!Globals.Instance.CompanyArchiveCheckin(new string(hash), release != 0))
            {
                return 7;
            }

            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion

    #region AddBackupArchive

    /// <summary>
    /// The add backup archive.
    /// </summary>
    /// <param name="fileName">
    /// The file name.
    /// </param>
    /// <param name="email">
    /// The email.
    /// </param>
    /// <param name="phone">
    /// The phone.
    /// </param>
    /// <returns>
    /// The add backup archive.
    /// </returns>
    internal static unsafe int AddBackupArchive(sbyte* fileName, sbyte* email, sbyte* phone)
    {
        Globals.lastException = null;
        Globals.lastWebException = null;
        try
        {
            // False from the portal gives 7, as in CompanyArchiveCheckin. email and phone are
            // passed on as text without checks.
            if (!Globals.Instance.AddBackupArchive(new string(fileName), new string(email), new string(phone)))
            {
                return 7;
            }

            return 0;
        }
        catch (WebException ex)
        {
            var webResponse = ex.Response as HttpWebResponse;
            if (webResponse != null)
            {
                if (webResponse.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    return 8;
                }
            }

            Globals.lastWebException = ex;
            return 4;
        }
        catch (Exception exception)
        {
            Globals.lastException = exception;
            return 1;
        }
    }

    #endregion
}

/// <summary>
/// The state that the functions of <see cref="Module1"/> share between the host's calls.
/// </summary>
internal static class Globals
{
    /// <summary>
    /// The portal client of the last login.
    /// </summary>
    internal static WeldeRia.MK.Portal.PortalApi Instance;

    /// <summary>
    /// The exception of the last call that failed, other than a web exception.
    /// </summary>
    internal static Exception lastException;

    /// <summary>
    /// The web exception of the last call that the portal refused or did not answer.
    /// </summary>
    internal static WebException lastWebException;
}
