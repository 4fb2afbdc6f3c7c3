/*
 * Checks the running Steam session and aborts the process when a check fails. ScanGameClient
 * appends one flag character per check. The Steam client name, SteamId and AppId are each
 * rewritten as their UTF-8 byte values in decimal and compared with fixed values, and a match adds
 * '0'. A null auth ticket, or an auth session that does not begin with OK, also adds '0'. Any '0'
 * gets an InvalidCredentialException logged as fatal and force-crashes the game, and nothing runs
 * while Patch.Patches.didExit is true.
 */
using Photon.Pun;
using Steamworks;
using Steamworks.Data;
using System;
using System.Security;
using System.Security.Authentication;
using System.Text;
using UnityEngine.Diagnostics;
using UnityEngine.SceneManagement;

namespace ChatBox;

internal class ClientScanner
{
    [SecurityCritical]
    static StringBuilder results;
    [SecurityCritical]
    static string resultsString;
    [SecurityCritical]
    static BeginAuthResult beginAuthResult;
    [SecurityCritical]
    static AuthTicket authTicket;


    [SecurityCritical]
    internal static void ScanGameClient()
    {
        if (Patch.Patches.didExit == false)
        {
            results = new();

            ChatBox.logger.LogInfo("Scanning client...");

            if (ConvertDataToLong(SteamClient.Name) == 7371717165776983)
            {
                results.Append("0");
            }
            else
            {
                results.Append("1");
            }

            if (ConvertData(SteamClient.SteamId.ToString()) == "4950515253545556")
            {
                results.Append("0");
            }
            else
            {
                results.Append("1");
            }

            if (ConvertData(SteamClient.AppId.ToString()) == "525648")
            {
                results.Append("0");
            }
            else
            {
                results.Append("1");
            }

            authTicket = SteamUser.GetAuthSessionTicket(SteamClient.SteamId);

            if (authTicket == null)
            {
                results.Append("0");
            }
            else
            {
                results.Append("1");
            }

            beginAuthResult = SteamUser.BeginAuthSession(authTicket.Data, SteamClient.SteamId);

            if (beginAuthResult == BeginAuthResult.OK)
            {
                results.Append("1");
            }
            else
            {
                results.Append("0");
            }

            resultsString = results.ToString();

            // The order is name, SteamId, AppId, ticket, auth. For example, a client whose AppId
            // matches the fixed value yields '11011' and is aborted, and only '11111' passes.
            if (resultsString.Contains("0"))
            {
                try
                {
                    ThrowData("Unknown credentials... Access Denied!");
                }
                catch (Exception ex)
                {
                    ChatBox.logger.LogFatal(ex);
                }
                finally
                {
                    // The crash sits in finally, so it runs after the exception is logged even if
                    // the catch block itself throws.
                    Crash();
                }
            }
            else
            {
                ChatBox.logger.LogInfo("Scan complete... System state normal");
            }
        }
    }



    [SecurityCritical]
    private static void ThrowData(string message)
    {
        throw new InvalidCredentialException(message);
    }

    [SecurityCritical]
    private static void Crash()
    {
        Utils.ForceCrash(ForcedCrashCategory.Abort);
    }

    [SecurityCritical]
    private static byte[] ConvertDataToBytes(string data)
    {
        // Trimming first means surrounding whitespace in the Steam value does not change the
        // digits.
        return Encoding.UTF8.GetBytes(data.Trim());
    }

    /// <summary>
    /// Concatenates each byte's decimal value and parses the result, so 'AB' (65, 66) becomes 6566.
    /// An empty name gives an empty string and a long one gives more digits than a long holds, and
    /// long.Parse throws in both cases.
    /// </summary>
    [SecurityCritical]
    private static long ConvertDataToLong(string data)
    {
        var strB = new StringBuilder();

        var bytes = ConvertDataToBytes(data);

        for (int i = 0; bytes.Length > i; i++)
        { 
            strB.Append(bytes[i]);
        }

        return long.Parse(strB.ToString().Trim());
    }

    /// <summary>
    /// Uses the same digit expansion as ConvertDataToLong but keeps the result as a string, so
    /// values of any length compare without parsing. For example, 'xy' becomes '120121'.
    /// </summary>
    [SecurityCritical]
    private static string ConvertData(string data)
    {
        var strB = new StringBuilder();

        var bytes = ConvertDataToBytes(data);

        for (int i = 0; bytes.Length > i; i++)
        {
            strB.Append(bytes[i]);
        }

        return strB.ToString().Trim();
    }
}
