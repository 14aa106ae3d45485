// Stand-in for the larger program's BMS.Utils helpers: logging, tracing, time zones, names, mail.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;

namespace BMS.Utils
{
    /// <summary>Writes one line a message to the console, with its level and the logger's name.</summary>
    public class BmsLogger
    {
        public enum Level { Debug, Error, Info, INFO = Info, INFORMATION = Info }

        private readonly string name;

        public BmsLogger(string name)
        {
            this.name = name;
        }

        public void LogFormat(Level level, string format, params object[] args)
        {
            Write(level.ToString(), string.Format(format, args));
        }

        public void LogInformation(string message)
        {
            Write(Level.Info.ToString(), message);
        }

        public void LogWarning(string message)
        {
            Write("Warning", message);
        }

        private void Write(string level, string message)
        {
            Console.WriteLine("{0:u} {1} [{2}] {3}", DateTime.UtcNow, name, level, message);
        }
    }

    public static class Tracer
    {
        public static void TraceMessage(string message)
        {
            Trace.WriteLine(message);
        }

        public static void TraceException(Exception e)
        {
            Trace.WriteLine(e.ToString());
        }
    }

    public static class TimeZoneUtil
    {
        /// <summary>
        /// Converts every settable DateTime and DateTime? property of the object between the given
        /// zone and UTC: to local time when toLocal is true, else from that zone's local time to UTC.
        /// </summary>
        public static void ConvertObjectDates(object entity, bool toLocal, TimeZoneInfo timeZone)
        {
            if (entity == null || timeZone == null) return;
            foreach (var property in entity.GetType().GetProperties().Where(p => p.CanWrite && (p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(DateTime?))))
            {
                var value = (DateTime?)property.GetValue(entity);
                if (value == null) continue;
                var date = DateTime.SpecifyKind(value.Value, toLocal ? DateTimeKind.Utc : DateTimeKind.Unspecified);
                property.SetValue(entity, toLocal ? TimeZoneInfo.ConvertTimeFromUtc(date, timeZone) : TimeZoneInfo.ConvertTimeToUtc(date, timeZone));
            }
        }
    }

    public static class Utilities
    {
        /// <summary>
        /// Splits a VistA name "LAST,FIRST MIDDLE" into LastName, FirstName and MiddleName; a
        /// missing part is empty.
        /// </summary>
        public static Dictionary<string, string> SplitPersonFullName(string fullName)
        {
            var parts = (fullName ?? string.Empty).Split(new[] { ',' }, 2);
            var given = parts.Length > 1 ? parts[1].Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            return new Dictionary<string, string>
            {
                { "LastName", parts[0].Trim() },
                { "FirstName", given.Length > 0 ? given[0] : string.Empty },
                { "MiddleName", given.Length > 1 ? given[1].Trim() : string.Empty }
            };
        }
    }

    public static class SendMail
    {
        /// <summary>Sends one message over SMTP; to may hold several addresses joined by commas.</summary>
        public static void Execute(string from, string to, string subject, string body, string host, int port, IEnumerable<string> attachments)
        {
            using (var message = new MailMessage(from, to, subject, body))
            using (var client = new SmtpClient(host, port))
            {
                foreach (var path in attachments ?? Enumerable.Empty<string>())
                    message.Attachments.Add(new Attachment(path));
                client.Send(message);
            }
        }
    }

    public static class ObjectExtensions
    {
        /// <summary>Lists the object's public properties as Name=Value, one a line when multiline.</summary>
        public static string ObjectToStringUsingPropertyReflection(this object entity, bool multiline)
        {
            return string.Join(multiline ? Environment.NewLine : ", ", entity.GetType().GetProperties().Select(p => p.Name + "=" + p.GetValue(entity)));
        }
    }
}
