/*
 * Defines the discovery contract for transport-specific subclasses: matching settings (key,
 * version, port, timeout), the message a host broadcasts, and an onReceived callback that
 * subclasses fire.
 */
using UnityEngine;

public abstract class NetDiscoveryBase : BSObjectBehaviour
{
    public delegate void OnReceivedMessage(string ip, int port, object message);

    public OnReceivedMessage onReceived;

    public int key = -1;
    public int version = 1;
    public int subversion = 1;
    public int broadcastPort = 32942;
    public int timeout = 1000;

    public object message;

    public abstract void Init();

    public abstract void BroadcastHost();

    public abstract void HostLookup();

    public abstract void StopBroadcasting();

    protected void InvokeOnReceivedMessage(string ip, int port, object message)
    {
        // With no subscriber, received messages are dropped silently.
        if (onReceived != null)
        {
            onReceived.Invoke(ip, port, message);
        }
    }
}
