// Stands in for the outgoing mail (SMTP) service: sends nothing; keeps every mail it is given, in
// order, and prints it on the console.
using System.Collections.Concurrent;

namespace BusinessRepository.MailServices
{
    public record Mail(string To, string Subject, string Body);

    public class MailSender
    {
        public ConcurrentQueue<Mail> Sent { get; } = new ConcurrentQueue<Mail>();

        public void Send(string to, string subject, string body)
        {
            Sent.Enqueue(new Mail(to, subject, body));
            Console.WriteLine($"Mail to {to}: {subject}\n{body}");
        }
    }
}
