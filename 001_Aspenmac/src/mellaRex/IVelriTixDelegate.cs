/*
 * Defines a void callback signature that takes a single string argument.
 */
namespace mellaRex
{
    public delegate void OnSendMailConnectServerError(string serverIP);
}
