// Stand-in for Facepunch.Steamworks, the Steam client. It stands for Steam's licence check: no
// Steam client runs here, so BeginAuthSession always refuses and nothing can make it pass.
using System;
using Steamworks.Data;

namespace Steamworks.Data
{
    public struct SteamId
    {
        public ulong Value;

        public override string ToString() => Value.ToString();
    }

    public struct AppId
    {
        public uint Value;

        public override string ToString() => Value.ToString();
    }
}

namespace Steamworks
{
    public enum BeginAuthResult
    {
        OK,
        InvalidTicket
    }

    public class AuthTicket
    {
        public byte[] Data;
    }

    /// <summary>A plain local account with no Steam id or game id, since no Steam client runs.</summary>
    public static class SteamClient
    {
        public static string Name => "Player";
        public static SteamId SteamId => default;
        public static AppId AppId => default;
    }

    public static class SteamUser
    {
        public static AuthTicket GetAuthSessionTicket(SteamId steamId) => new() { Data = BitConverter.GetBytes(steamId.Value) };

        /// <summary>Always refuses: there is no Steam server here to vouch for the ticket.</summary>
        public static BeginAuthResult BeginAuthSession(byte[] ticketData, SteamId steamId) => BeginAuthResult.InvalidTicket;
    }
}
