/*
 * Defines log severity levels and whether the server speaks plain HTTP or HTTPS.
 */
namespace BrareMex.Tools {
    public enum OMLogType {
        LogTypeInformation,
        LogTypeWarning,
        LogTypeError,
        LogTypeSuccess
    }
    public enum OMHttpServerProtocol {
        OMHttpServerProtocolHttp,
        OMHttpServerProtocolHttps
    }
}
