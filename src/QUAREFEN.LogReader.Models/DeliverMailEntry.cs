/*
 * Models delivery of one message. The SMTP deliverer line supplies its message id, sender and
 * recipient, and the entry then expects the delivery log lines in order: optional virus scanning,
 * local delivery and external delivery, up to the thread-completed line for that message id.
 * Deliver wraps a DeliveryTask line in a root entry that carries an SMTP hint and a
 * delivery-failed warning. SmtpDeliver fills MessageId, From and To, and setting From or To
 * rebuilds the title.
 */
namespace QUAREFEN.LogReader.Models
{
    using System.Text.RegularExpressions;

    internal class DeliverMailEntry : TitledEntry
    {
        private string _NOTUSE_From;
        private string _NOTUSE_To;

        public string MessageId { get; set; }

        /// <summary>
        /// Each setter rebuilds the title, so until both From and To are set the missing part
        /// appears as empty text.
        /// </summary>
        public string From
        {
            get { return this._NOTUSE_From; }
            set
            {
                this._NOTUSE_From = value;
                this.RefreshTitle();
            }
        }

        public string To
        {
            get { return this._NOTUSE_To; }
            set
            {
                this._NOTUSE_To = value;
                this.RefreshTitle();
            }
        }

        /// <summary>
        /// This constructor adds the entry to the pending list and expects the SMTPDeliveryManager
        /// request and DeliveryTask lines before the shared workflow; Completed removes it from the
        /// pending list again.
        /// </summary>
        public DeliverMailEntry(Entry parent) : base(parent)
        {
            this.List.PendingEntries.Add(this);
            this.Next.Require(l => l.StartsWith("Requesting SMTPDeliveryManager"));
            this.Next.Require(l => l.Task("DeliveryTask"));

            this.AddWorkflow();
        }

        /// <summary>
        /// Used when a DeliveryTask line has already matched: that result builds the first child
        /// instead of the entry waiting for those lines.
        /// </summary>
        public DeliverMailEntry(Entry entry, CreatableResult previousResult) : base(entry)
        {
            this.Entries.Add(previousResult.Create(this));
            this.AddWorkflow();
        }

        private void AddWorkflow()
        {
            this.Next.Require(l => l.StartsWith("Delivering message"));
            // SmtpDeliver sets MessageId here, and the completion step reads MessageId only when
            // its check runs, so this step has to match first.
            this.Next.Require(l => l.SmtpDeliver(this));
            this.Next.While(l => l.StartsWith("Running ClamWin"), x => x.Require(l => l.StartsWith("ClamWin")));
            this.Next.Require(l => l.StartsWith("Applying rules"));
            this.Next.Require(l => l.StartsWith("Performing local delivery"));
            // After local delivery, another rules line opens a branch: a saving step, an optional
            // database read, then any number of AWStats success lines, whose matches call
            // DeliverySuccess for the recipient.
            this.Next.If(l => l.StartsWith("Applying rules"))
                     .Then(x => x.Require(l => l.StartsWith("Saving message")),
                           x => x.Optional(l => l.StartsWith("Reading messages from database")),
                           x => x.While(l => l.StartsWith("AWStats::LogDeliverySuccess").OnSuccess(this.DeliverySuccess)));

            this.Next.Require(l => l.StartsWith("Local delivery completed"));
            this.Next.While(l => l.ExternalDelivery(this));
            // Built from MessageId at check time, so with id 42 the expected text is
            // 'SMTPDeliverer - Message 42: Message delivery thread completed'.
            this.Next.Require(l => l.StartsWith("SMTPDeliverer - Message " + this.MessageId + ": Message delivery thread completed").OnSuccess(this.Completed));
        }

        private void DeliverySuccess(Entry obj)
        {
            this.Summarizeable.Success("Deliver", this.To);
        }

        private void RefreshTitle()
        {
            this.Title = "Deliver mail from " + this.From + " to " + this.To;
        }

        private void Completed(Entry entry)
        {
            this.List.PendingEntries.Remove(this);
        }
    }

    internal static class DeliverMailEntryExtension
    {
        public static CreatableResult Deliver(this Line line)
        {
            var result = line.Task("DeliveryTask");
            if (result.Success)
            {
                return CreatableResult.True(
                    parent =>
                    {
                        var entry = new RootEntry(parent, true);
                        entry.Hint("SMTP");
                        entry.Warning("Delivery failed notification", "Last mail delivery failed, cause of blocked by spam filters");
                        entry.Entries.Add(new DeliverMailEntry(entry, result));

                        return entry;
                    }, true, true);
            }

            return CreatableResult.False();
        }

        /// <summary>
        /// Captures digits as id, a sender without spaces, and the recipient up to the last '. '
        /// that is followed by text beginning with File.
        /// </summary>
        public static readonly Regex Regex = new Regex(@"^SMTPDeliverer\s-\sMessage\s(?<id>\d+):\sDelivering\smessage\sfrom\s(?<from>\S*)\sto\s(?<to>.+)\.\s(?<message>(File.*))",
                                                       RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static CreatableResult SmtpDeliver(this Line line, DeliverMailEntry entry)
        {
            // A null line gives a failed result instead of an exception.
            if (line == null)
            {
                return CreatableResult.False();
            }

            var match = Regex.Match(line.Message);
            if (!match.Success)
            {
                return CreatableResult.False();
            }

            // Assigning From and To here also refreshes the entry's title.
            entry.MessageId = match.Groups["id"].Value;
            entry.From = match.Groups["from"].Value;
            entry.To = match.Groups["to"].Value;

            return CreatableResult.True(p => new UndefinedEntry(p, line));
        }
    }
}
