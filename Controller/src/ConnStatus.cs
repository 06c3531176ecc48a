/*
 * Carries the connection state, error and reason handed to ConnectionStatusEvent handlers.
 */
namespace Controller
{
    public class ConnStatus
    {
        public ConnectionStatus ConnectionStatus { get; set; }
        public JabberError JError { get; set; }
        public JabberErrorReason JErrorReason { get; set; }
    }
}
