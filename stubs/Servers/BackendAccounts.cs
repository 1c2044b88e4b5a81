// Stand-in for the backend's platform accounts: log in, sign up, recovery, log out, status, Facebook and Google+ log ins.
// Answers as the game's TalsavikCredentials reads them: the credentials' keys, or "errorCode" and "error".
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace Servers
{
    public static partial class Backend
    {
        // The error codes the game maps (TalsavikCredentials.ErrorCode).
        const int InvalidToken = 2;
        const int MaintenanceError = 4;
        const int InvalidUserPassword = 6;
        const int RepeatedEmail = 8;
        const int InvalidRegistrationData = 9;

        class Account
        {
            public string Email;
            public string Password;
            public long IdUser;
            public string Nick;
            public string Token;
            public string Gender;
            public string FacebookToken;
            public string GoogleToken;
            public string AuthType = "TALSAVIK";
            public bool LoggedOut;
        }

        static readonly List<Account> accounts = new List<Account>();

        static void LoadAccounts(string file)
        {
            lock (accounts)
            {
                accounts.Clear();
                JsonArray list = ReadJson(file) as JsonArray ?? new JsonArray();
                foreach (JsonNode node in list)
                {
                    JsonObject entry = node as JsonObject;
                    if (entry == null)
                        continue;
                    var account = new Account
                    {
                        Email = GetString(entry, "email", string.Empty),
                        Password = GetString(entry, "password", string.Empty),
                        IdUser = GetLong(entry, "idUser", 0),
                        Nick = GetString(entry, "nick", null),
                        Token = GetString(entry, "token", null),
                        Gender = GetString(entry, "gender", "UNDEFINED"),
                        FacebookToken = GetString(entry, "facebookToken", null),
                        GoogleToken = GetString(entry, "googleToken", null),
                    };
                    if (account.IdUser <= 0)
                        account.IdUser = NextIdUser();
                    account.Nick = account.Nick ?? "Player" + account.IdUser;
                    account.Token = account.Token ?? NewToken(account.IdUser);
                    accounts.Add(account);
                }
            }
        }

        static long NextIdUser()
        {
            long max = 1000;
            foreach (Account account in accounts)
                max = Math.Max(max, account.IdUser);
            return max + 1;
        }

        static string NewToken(long idUser)
        {
            return "tok-" + idUser + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        static Account Find(Predicate<Account> match)
        {
            foreach (Account account in accounts)
                if (match(account))
                    return account;
            return null;
        }

        static JsonObject Error(int code, string message)
        {
            return new JsonObject { ["errorCode"] = code, ["error"] = message };
        }

        /// <summary>What TalsavikCredentials.Parse reads; username and password are the game server's log in.</summary>
        static JsonObject Credentials(Account account, Dictionary<string, string> values)
        {
            if (Maintenance)
                return Error(MaintenanceError, "Maintenance");
            string environment = Get(values, "environment");
            string locale = Get(values, "locale");
            return new JsonObject
            {
                ["username"] = account.Nick,
                ["password"] = account.Token,
                ["idUser"] = account.IdUser,
                ["idVideoGame"] = idVideoGame,
                ["showPubli"] = showPubli,
                ["environment"] = string.IsNullOrEmpty(environment) ? "ANDROID" : environment,
                ["locale"] = string.IsNullOrEmpty(locale) ? "en" : locale,
                ["authType"] = account.AuthType,
                ["talsavikToken"] = account.Token,
                ["email"] = account.Email,
                ["gender"] = account.Gender,
            };
        }

        static JsonObject Status(Dictionary<string, string> values)
        {
            string token = Get(values, "talsavikToken");
            lock (accounts)
            {
                Account account = string.IsNullOrEmpty(token) ? null : Find(a => a.Token == token && !a.LoggedOut);
                if (account == null)
                    return Maintenance ? Error(MaintenanceError, "Maintenance") : Error(InvalidToken, "Invalid token");
                return Credentials(account, values);
            }
        }

        static JsonObject Login(Dictionary<string, string> values)
        {
            string email = Get(values, "email") ?? string.Empty;
            string password = Get(values, "password") ?? string.Empty;
            lock (accounts)
            {
                // Accounts made by ExternalAccount have an empty e-mail, and the Length check
                // keeps them out of e-mail log in even when the e-mail sent is empty.
                Account account = Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase) && a.Email.Length > 0);
                if (account == null)
                    return Error(InvalidUserPassword, "Unknown e-mail");
                if (account.Password != password)
                    return Error(InvalidUserPassword, "Wrong password");
                account.LoggedOut = false;
                account.AuthType = "TALSAVIK";
                return Credentials(account, values);
            }
        }

        static JsonObject Register(Dictionary<string, string> values)
        {
            string email = (Get(values, "email") ?? string.Empty).Trim();
            string username = (Get(values, "username") ?? string.Empty).Trim();
            string password = Get(values, "password") ?? string.Empty;
            if (Maintenance)
                return Error(MaintenanceError, "Maintenance");
            if (email.IndexOf('@') <= 0 || username.Length == 0 || password.Length == 0)
                return Error(InvalidRegistrationData, "Invalid registration data");
            lock (accounts)
            {
                if (Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)) != null)
                    return Error(RepeatedEmail, "E-mail already registered");
                var account = new Account
                {
                    Email = email,
                    Password = password,
                    IdUser = NextIdUser(),
                    Nick = username,
                    Gender = Get(values, "gender") ?? "UNDEFINED",
                };
                account.Token = NewToken(account.IdUser);
                accounts.Add(account);
                return Credentials(account, values);
            }
        }

        static JsonObject Recover(string email)
        {
            email = email ?? string.Empty;
            lock (accounts)
            {
                if (email.Length == 0 || Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)) == null)
                    return Error(InvalidUserPassword, "Unknown e-mail");
            }
            // No message is sent here: a known address only gets the "sent" answer, and the
            // account's password stays as it was.
            return new JsonObject { ["result"] = "sent" };
        }

        static JsonObject Logout(string token)
        {
            lock (accounts)
            {
                Account account = string.IsNullOrEmpty(token) ? null : Find(a => a.Token == token);
                if (account != null)
                    account.LoggedOut = true;
            }
            return new JsonObject { ["result"] = "ok" };
        }

        /// <summary>The account of a Facebook or Google+ token: the one holding it, else the one of
        /// talsavikToken (account matching), else a new one for the run.</summary>
        static Account ExternalAccount(string externalToken, string talsavikToken, bool facebook)
        {
            lock (accounts)
            {
                // The Facebook or Google token is taken as it comes, with no check against
                // Facebook or Google. It matches an account only when it equals the token last
                // stored on it, and any other non-empty token, with no talsavikToken account,
                // makes a new account.
                Account account = string.IsNullOrEmpty(externalToken) ? null
                    : Find(a => (facebook ? a.FacebookToken : a.GoogleToken) == externalToken);
                if (account == null && !string.IsNullOrEmpty(talsavikToken))
                    account = Find(a => a.Token == talsavikToken);
                if (account == null)
                {
                    account = new Account { Email = string.Empty, Password = string.Empty, IdUser = NextIdUser(), Gender = "UNDEFINED" };
                    account.Nick = (facebook ? "Facebook" : "Google") + account.IdUser;
                    account.Token = NewToken(account.IdUser);
                    accounts.Add(account);
                }
                if (facebook)
                    account.FacebookToken = externalToken;
                else
                    account.GoogleToken = externalToken;
                account.AuthType = facebook ? "FACEBOOK" : "GOOGLE";
                account.LoggedOut = false;
                return account;
            }
        }

        static Account FacebookAccount(string facebookToken, string talsavikToken)
        {
            return ExternalAccount(facebookToken, talsavikToken, true);
        }

        static Account GoogleAccount(string idToken, string talsavikToken)
        {
            return ExternalAccount(idToken, talsavikToken, false);
        }
    }
}
