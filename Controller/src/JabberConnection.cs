/*
 * Defines the error, reason and connection-state codes carried by ConnStatus. ConnectionStatus
 * starts at 1, so an unset ConnStatus field holds 0, which is neither Connected nor Disconnected.
 */
using TracerX;

namespace Controller
{
    public enum JabberError
    {
        tNone = 0,
        tUnableToConnect = 1,
        tConnectionAborted = 2,
        tMalformedRequest = 3,
        tInvalidJid = 4,
        tConnectionFailure = 5,
    };

    public enum JabberErrorReason
    {
        tNone = 0,
        tBadHost = 1,
        tBadPassword = 2,
        tNotAuthorized = 3,
        tNonSipExtension = 4,
        tJidTimeout = 5,
        tConnRequestFailed = 6,
        tConnAbortedByHost = 7,
        tNetNotAvailable = 8,
        tBadIp = 9,
        tInvalidIp = 10
    };
	
	
	public enum ConnectionStatus
    {
		Connected = 1,
		Disconnected = 2
    };
}
