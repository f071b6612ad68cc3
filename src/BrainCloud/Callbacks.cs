/*
 * Declares callback signatures for responses, failures, file uploads, logging and network errors;
 * most pass JSON text as a string.
 */
namespace BrainCloud
{
    public delegate void EventCallback(string jsonResponse);

    public delegate void FailureCallback(int status, int reasonCode, string jsonError, object cbObject);

    public delegate void FileUploadFailedCallback(string fileUploadId, int statusCode, int reasonCode, string jsonResponse);

    public delegate void FileUploadSuccessCallback(string fileUploadId, string jsonResponse);

    public delegate void LogCallback(string log);

    public delegate void NetworkErrorCallback();

    /// <summary>
    /// Unlike the other response callbacks, this one delivers the payload as a byte array.
    /// </summary>
    public delegate void RSDataCallback(byte[] jsonResponse);

    public delegate void RTTCallback(string jsonResponse);
}
