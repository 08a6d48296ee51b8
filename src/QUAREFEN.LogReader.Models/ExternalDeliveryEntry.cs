/*
 * Models the log lines of one external delivery attempt that belongs to a DeliverMailEntry. The
 * constructor keeps the opening line as a child and then chains predicates on Next for the lines
 * expected after it: MX result, delivery processing, delivery summary, and finally either
 * error-log submission or rescheduling. Some predicates embed the parent's MessageId, so they only
 * match lines about that message. OnSuccess callbacks attach hints or errors to Summarizeable when
 * certain branches are taken.
 */
using System;

namespace QUAREFEN.LogReader.Models
{
    class ExternalDeliveryEntry : Entry
    {
        public ExternalDeliveryEntry(DeliverMailEntry parent, Line line) : base(parent)
        {
            // The opening line is stored as an UndefinedEntry child. ExternalDeliveryExtension
            // only builds this entry when that line's message starts with "DNS MX lookup".
            Entries.Add(new UndefinedEntry(this, line));

            Next.Require(l => l.StartsWith("DNS - MX Result"));
            // Repeats as long as lines satisfy ExternalDeliveryProcess for the parent, so any
            // number of processing lines, including none, can follow the MX result.
            Next
                .While(l => l.ExternalDeliveryProcess(parent));

            // The "no mail servers" line is optional and must carry this parent's MessageId. When
            // it matches, NoMailServer records the error.
            Next
                .Optional(l => l.StartsWith("SMTPDeliverer - Message " + parent.MessageId + ": No mail servers could be found").OnSuccess(NoMailServer));

            Next
                .Require(l => l.StartsWith("Summarizing delivery result"));


            // Three outcomes follow the summary start: success statistics, failure statistics, or
            // straight to "Summarized delivery results". Only the success branch may also contain
            // the message-deletion lines.
            Next
                .If(l => l.StartsWith("AWStats::LogDeliverySuccess").OnSuccess(DeliverySuccess))
                .Then(
                    x =>
                    {
                        x
                            .While(l => l.StartsWith("AWStats::LogDeliverySuccess"));
                    },
                    x =>
                    {
                        x
                            .Require(l => l.StartsWith("Summarized delivery results"));
                    },
                    x =>
                    {
                        x
                            .If(l => l.StartsWith("Deleting message"))
                            .Then(
                                x2 =>
                                {
                                    x2
                                        .Require(l => l.StartsWith("Deleting message file"));
                                });
                    })
                .ElseIf(l => l.StartsWith("AWStats::LogDeliveryFailure").OnSuccess(DeliveryFailed))
                .Then(
                    x =>
                    {
                        x
                            .While(l => l.StartsWith("AWStats::LogDeliveryFailure"));
                    },
                    x =>
                    {
                        x
                            .Require(l => l.StartsWith("Summarized delivery results"));
                    })
                .ElseIf(l => l.StartsWith("Summarized delivery results"))
                .Then();
            // After the summary, the attempt ends either by submitting an error log or by
            // rescheduling. Each path then requires its own deletion lines.
            Next
                .If(l => l.StartsWith("SD::SubmitErrorLog"))
                .Then
                (
                    x2 =>
                    {
                        // "Saving message" is optional here. When it appears, the closing
                        // "SD::~SubmitErrorLog" must follow it.
                        x2
                            .If(l => l.StartsWith("Saving message"))
                            .Then(
                                x3 =>
                                {
                                    x3
                                        .Require(l => l.StartsWith("SD::~SubmitErrorLog"));
                                });
                    },
                    x2 => { x2.Require(l => l.StartsWith("Deleting message")); },
                    x2 => { x2.Require(l => l.StartsWith("Deleting message file")); }
                )
                .ElseIf(l => l.StartsWith("SD::RescheduleDelivery"))
                .Then
                (
                    x =>
                    {
                        x
                            .Require(l => l.StartsWith("Retrieving retry options"));
                    },
                    x =>
                    {
                        // "Starting rescheduling" marks a retry and must be followed by four lines
                        // ending in "Message rescheduled for later delivery". "Aborting delivery"
                        // marks an abandoned retry and then repeats failure statistics.
                        x
                            .If(l => l.StartsWith("Starting rescheduling").OnSuccess(Retry))
                            .Then
                            (
                                x2 => { x2.Require(l => l.StartsWith("SMTPDeliverer - Message " + parent.MessageId + ": Message could not be delivered")); },
                                x2 => { x2.Require(l => l.StartsWith("PersistentMessage::SetNextTryTime")); },
                                x2 => { x2.Require(l => l.StartsWith("PersistentMessage::~SetNextTryTime")); },
                                x2 => { x2.Require(l => l.StartsWith("Message rescheduled for later delivery")); }
                            )
                            .ElseIf(l => l.StartsWith("Aborting delivery").OnSuccess(AbortRetry))
                            .Then
                            (
                                x2 => { x2.Require(l => l.StartsWith("SMTPDeliverer - Message " + parent.MessageId + ": Message could not be delivered")); },
                                x2 => { x2.While(l => l.StartsWith("AWStats::LogDeliveryFailure")); }
                            );
                    },
                    x2 => { x2.Require(l => l.StartsWith("Message not rescheduled for later delivery")); },
                    x2 => { x2.Require(l => l.StartsWith("SD::SubmitErrorLog")); },
                    x2 => { x2.Require(l => l.StartsWith("Deleting message")); },
                    x2 => { x2.Require(l => l.StartsWith("Deleting message file")); }
                );
        }

        /// <summary>
        /// Only adds a "Retry" hint to the summary. The matched entry is not read.
        /// </summary>
        private void Retry(Entry obj)
        {
            Summarizeable.Hint("Retry");
        }

        private void AbortRetry(Entry obj)
        {
            // Marks the summary with an abort hint when rescheduling was abandoned.
            Summarizeable.Hint("Abort retry");
        }

        private void NoMailServer(Entry obj)
        {
            // Unlike the retry hints, a missing mail server is recorded as an error.
            Summarizeable.Error("Server not found");
        }

        private void DeliverySuccess(Entry obj)
        {
        }

        private void DeliveryFailed(Entry obj)
        {
        }
    }
}
