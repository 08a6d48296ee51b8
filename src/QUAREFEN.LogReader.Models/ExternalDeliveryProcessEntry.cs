/*
 * Models an external delivery process inside a mail delivery: the starting line, then a session
 * for the message id, then the completed line.
 */
namespace QUAREFEN.LogReader.Models
{
    internal class ExternalDeliveryProcessEntry : Entry
    {
        public ExternalDeliveryProcessEntry(Entry parent, Line line, string messageId) : base(parent)
        {
            this.Entries.Add(new UndefinedEntry(this, line));

            this.Next.Require(l => l.ExternalDeliverySession(messageId));
            this.Next.Require(l => l.StartsWith("External delivery process completed"));
        }
    }

    internal static class ExternalDeliveryProcessEntryExtension
    {
        public static CreatableResult ExternalDeliveryProcess(this Line line, DeliverMailEntry entry)
        {
            if (line.Message.StartsWith("Starting external delivery process"))
            {
                // The entry is parented to the given delivery entry, not to the factory argument
                // p, and MessageId is read at match time, so SmtpDeliver must already have set it.
                return CreatableResult.True(p => new ExternalDeliveryProcessEntry(entry, line, entry.MessageId));
            }

            return CreatableResult.False();
        }
    }
}
