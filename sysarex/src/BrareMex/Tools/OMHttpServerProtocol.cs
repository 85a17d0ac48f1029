/*
 * Defines whether the server speaks plain HTTP or HTTPS.
 */
namespace BrareMex.Tools {
    public enum OMHttpServerProtocol {
        OMHttpServerProtocolHttp,
        OMHttpServerProtocolHttps
    }
}
