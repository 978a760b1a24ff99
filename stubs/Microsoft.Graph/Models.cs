// Stand-in for the Microsoft Graph client library, which no registry here serves: the models
// that RaldeTro sends and reads, written as Graph's REST API names them.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    public class Entity
    {
        public string Id { get; set; }

        [JsonProperty("@odata.type")]
        public string ODataType { get; set; }
    }

    public class Application : Entity
    {
        public string AppId { get; set; }
        public string DisplayName { get; set; }
        public string SignInAudience { get; set; }
        public PublicClientApplication PublicClient { get; set; }
        public IEnumerable<RequiredResourceAccess> RequiredResourceAccess { get; set; }
    }

    public class PublicClientApplication
    {
        public IEnumerable<string> RedirectUris { get; set; }
    }

    public class RequiredResourceAccess
    {
        public string ResourceAppId { get; set; }
        public IEnumerable<ResourceAccess> ResourceAccess { get; set; }
    }

    public class ResourceAccess
    {
        public Guid? Id { get; set; }
        public string Type { get; set; }
    }

    public class User : Entity
    {
        public string UserPrincipalName { get; set; }
    }

    public class Event : Entity
    {
        public string Subject { get; set; }
    }

    public class Message : Entity
    {
        public string Subject { get; set; }
        public ItemBody Body { get; set; }
        public Recipient From { get; set; }
        public IEnumerable<Recipient> ToRecipients { get; set; }
        public IMessageAttachmentsCollectionPage Attachments { get; set; }
    }

    public class Recipient
    {
        public EmailAddress EmailAddress { get; set; }
    }

    public class EmailAddress
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class ItemBody
    {
        public BodyType? ContentType { get; set; }
        public string Content { get; set; }
    }

    public enum BodyType
    {
        Text,
        Html
    }

    public class Attachment : Entity
    {
        public string Name { get; set; }
        public int? Size { get; set; }
    }

    public class FileAttachment : Attachment
    {
        public FileAttachment()
        {
            ODataType = "#microsoft.graph.fileAttachment";
        }

        public byte[] ContentBytes { get; set; }
    }

    public class AttachmentItem
    {
        public AttachmentType? AttachmentType { get; set; }
        public string Name { get; set; }
        public long? Size { get; set; }
    }

    public enum AttachmentType
    {
        File
    }

    public class UploadSession
    {
        public string UploadUrl { get; set; }
    }

    /// <summary>
    /// Graph's error body: {"error":{"code":…,"message":…}}.
    /// </summary>
    public class Error
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class ServiceException : Exception
    {
        /// <summary>
        /// Only the error's code and message survive, joined into the exception message. The
        /// library's ServiceException also keeps the Error object and the HTTP status code for
        /// callers to read.
        /// </summary>
        public ServiceException(Error error)
            : base(error.Code + ": " + error.Message)
        {
        }
    }

    public interface ICollectionPage<T> : IList<T>
    {
    }

    /// <summary>
    /// A page here is only a list. The library's typed pages also carry a request for the next
    /// page, so code reading these never sees further pages.
    /// </summary>
    public class CollectionPage<T> : List<T>, ICollectionPage<T>
    {
    }

    public interface IGraphServiceUsersCollectionPage : ICollectionPage<User>
    {
    }

    public class GraphServiceUsersCollectionPage : CollectionPage<User>, IGraphServiceUsersCollectionPage
    {
    }

    public interface IMessageAttachmentsCollectionPage : ICollectionPage<Attachment>
    {
    }

    public class MessageAttachmentsCollectionPage : CollectionPage<Attachment>, IMessageAttachmentsCollectionPage
    {
    }
}
