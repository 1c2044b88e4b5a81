using System;
using System.Net;
using System.Net.Sockets;

namespace TaldaRio
{
    public static class NetUtils
    {
        /// <summary>
        /// Each address is cached after the first successful lookup; a failed lookup is not cached,
        /// so the next call tries again.
        /// </summary>
        private static IPAddress publicIp;
        private static IPAddress privateIp;

        public static IPAddress GetLoopBack()
        {
            return "127.0.0.1".ToIp();
        }

        public static IPAddress GetPublicIp()
        {
            try
            {
                if (publicIp == null)
                {
                    System.Net.WebClient c = new System.Net.WebClient();
                    // A blocking HTTP request to a public IP echo service on the calling thread.
                    // If the text does not parse, ToIp gives null, so this call returns null and
                    // the next call tries again.
                    publicIp = c.DownloadString("https://api.ipify.org").ToIp();
                }
                return publicIp;
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogWarning(string.Format("Failed to get private IP: {0}", e));
                return "0.0.0.0".ToIp();
            }
        }

        public static IPAddress GetPrivateIp()
        {
            if(privateIp == null)
            {
                // Connecting a UDP socket sends no packet; it only makes the OS choose a route and
                // a local address, which LocalEndPoint then reports.
                using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))    // use addres in the local subnet ( we don't really care about the point we connect to )
                {
                    // A failure here is not caught and reaches the caller, for example
                    // NetSocketListen.DefaultHostIP.
                    s.Connect("10.0.2.4", 65530);
                    IPEndPoint ep = s.LocalEndPoint as IPEndPoint;
                    if (ep != null)
                        privateIp = ep.Address;
                }
            }
            return privateIp ?? "0.0.0.0".ToIp();
        }

        public static IPAddress GetIpFromHostName(string hostName)
        {
            System.Net.IPHostEntry host= Dns.GetHostEntry(hostName);
            foreach(IPAddress ip in host.AddressList)
            {
                if(ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip;
                }
            }
            return "0.0.0.0".ToIp();
        }

        /// <summary>
        /// Extension method: a string that does not parse returns defaultIp, which is null when
        /// omitted.
        /// </summary>
        public static IPAddress ToIp(this string s, IPAddress defaultIp = null)
        {
            IPAddress retVal;
            if(IPAddress.TryParse(s, out retVal)){
                return retVal;
            }
            return defaultIp;
        }

        
        /// <summary>
        /// Returns true when the mail was sent synchronously or merely queued when async is true;
        /// in that case a later failure reaches only sendCompletedCallback. Any exception while
        /// building or sending synchronously returns false.
        /// </summary>
        public static bool SendMail(string from, string to, string subject, string body, string smtp, string user, string pass, 
            bool async = false, System.Net.Mail.SendCompletedEventHandler sendCompletedCallback = null)
        {
            try {
                System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
                mail.From = new System.Net.Mail.MailAddress(@from);
                mail.To.Add(to);
                mail.Subject = subject;
                mail.Body = body;

                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(smtp);
                client.Port = 587;
                client.Credentials = new System.Net.NetworkCredential(user, pass);
                client.EnableSsl = true;

                if (async)
                {
                    if (sendCompletedCallback != null)
                        client.SendCompleted += sendCompletedCallback;
                    // "LogMail" is the user token that the completion handler receives as
                    // UserState.
                    client.SendAsync(mail, "LogMail");
                }
                else
                {
                    client.Send(mail);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
