/*
 * An immutable inbox message with an id, subject, summary, HTML body, optional sent date and read
 * flag. Because it is a readonly struct, WithIsRead is how a message is marked read or unread.
 */
using System;

namespace Veltalix.Forms.Model
{
    /// <summary>
    /// A message of the customer's inbox.
    /// </summary>
    public readonly struct InboxItem
    {
        public string Id { get; }

        public string Subject { get; }

        public string Summary { get; }

        public string HtmlContent { get; }

        /// <summary>
        /// Null for a pinned message.
        /// </summary>
        public DateTime? SentDate { get; }

        public bool IsRead { get; }

        public InboxItem(string id, string subject, string summary, string htmlContent, DateTime? sentDate, bool isRead)
        {
            Id = id;
            Subject = subject;
            Summary = summary;
            HtmlContent = htmlContent;
            SentDate = sentDate;
            IsRead = isRead;
        }

        /// <summary>
        /// Returns a new item that copies every other field unchanged; the original value keeps its
        /// old read flag.
        /// </summary>
        public InboxItem WithIsRead(bool isRead) => new InboxItem(Id, Subject, Summary, HtmlContent, SentDate, isRead);
    }
}
