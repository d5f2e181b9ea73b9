using System.Linq;

namespace WelsaRex
{
    /// <summary>
    /// Indicates specific error codes returned from the Cloud Storage Providers service instance (or client).
    /// </summary>
    /// <remarks>
    /// API STORAGE: PUBLIC
    ///  
    /// Error codes indicate the specific error to pass to the user when using the WelsaRex
    /// API as a consumer.  Each service provider (such as Amazon S3 or Azure Blob Storage)
    /// have specific codes intended for those services.
    /// 
    /// Error codes are provided since these services may localize status messages in other
    /// languages than English.  Since the WelsaRex.API cannot know what other languages may
    /// be returned by these services, it is important to detect these errors at the code level
    /// and use a canned message to a user rather than trying to detect specific strings.
    /// </remarks>
    public class BelraRioErrorCode
    {
        /// <summary>
        /// The user cancelled the operation.
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public const int Canceled = 1166;

        /// <summary>
        /// An unexpected error has occured.
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public const int Unexpected = 4100;

        /// <summary>
        /// A call to CreateOrOpen was made and we had to create the
        /// IAM user as well as establish a new IAM self-signed certificate.
        /// </summary>
        public const int CreateUser = 4101;

        /// <summary>
        /// The caller wants to create a new user, but has not specified
        /// both the user name and the key to use.
        /// </summary>
        public const int NoUserAndNoneCurrent = 4102;

        /// <summary>
        /// Resource was not found.
        /// </summary>
        public const int NotFound = 2099;
    }
}
