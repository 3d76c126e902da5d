/*
 * Implements LAN discovery directly on Unity's low-level NetworkTransport. A host serializes the
 * shared message and broadcasts it. A client binds the broadcast port, polls for broadcasts each
 * frame, decodes them and hands them to onReceived. Init must run first because it starts the
 * transport. broadcastMode records the active role, and both roles share one lazily created
 * transport host.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class NetDiscoveryCustom : NetDiscoveryBase
{
    public enum BroadcastType
    {
        None,
        Server,
        Client
    }

    /// <summary>
    /// Becomes Server only after a broadcast starts without error, Client in HostLookup, and None
    /// again in StopBroadcasting. Update polls only in Client mode.
    /// </summary>
    BroadcastType broadcastMode = BroadcastType.None;

    /// <summary>
    /// -1 means no transport host has been added yet. Whichever of BroadcastHost or HostLookup runs
    /// first creates the host, and the other reuses it.
    /// </summary>
    int hostId = -1;

    // Broadcasts come from any host on the network: only the string message a host sends is read back.
    BinaryFormatter formatter = new BinaryFormatter() { Binder = new Utils.TypesBinder(typeof(string)) };

    public override void Init()
    {
        NetworkTransport.Init();
    }

    /// <summary>
    /// Runs the formatter into a memory stream and returns the stream's own backing array.
    /// </summary>
    byte[] ObjectToByte(object obj)
    {
        MemoryStream ms = new MemoryStream();

        formatter.Serialize(ms, message);

        byte[] buffer = ms.GetBuffer();
        ms.Close();

        return buffer;
    }

    /// <summary>
    /// Throws when the bytes are not an object this formatter accepts. Update catches that and
    /// skips the broadcast.
    /// </summary>
    object ByteToObject(byte[] buffer)
    {
        MemoryStream ms = new MemoryStream(buffer);

        object temp;
        temp = formatter.Deserialize(ms);

        ms.Close();

        return temp;
    }

    public override void BroadcastHost()
    {
        try
        {
            byte[] buffer = ObjectToByte(message);
            byte error;

            // Creates a host with one unreliable channel and up to 32 connections. No port is
            // given, unlike HostLookup, which must bind broadcastPort to hear broadcasts.
            if (hostId == -1)
            {
                ConnectionConfig cc = new ConnectionConfig();
                cc.AddChannel(QosType.Unreliable);

                HostTopology hostT = new HostTopology(cc, 32);

                hostId = NetworkTransport.AddHost(hostT);
            }

            // Sends the message to broadcastPort every timeout milliseconds. Receivers accept it
            // only when their key, version and subversion match.
            NetworkTransport.StartBroadcastDiscovery(hostId, broadcastPort, key,
                version, subversion, buffer, buffer.Length, timeout, out error);

            if (error != (byte)NetworkError.Ok)
            {
                Debug.LogError("Error broadcasting: " + NetworkErrorToString(error));
            }
            else
            {
                // Set only on success, so StopBroadcasting does not try to stop a broadcast that
                // never started.
                broadcastMode = BroadcastType.Server;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.ToString(), this);
        }
    }

    public override void HostLookup()
    {
        if (hostId == -1)
        {
            ConnectionConfig cc = new ConnectionConfig();
            cc.AddChannel(QosType.Unreliable);

            HostTopology hostT = new HostTopology(cc, 32);

            // Binding broadcastPort is what lets this host receive broadcasts. The credentials set
            // below filter out hosts whose key or versions differ.
            hostId = NetworkTransport.AddHost(hostT, broadcastPort);
        }

        byte error;
        NetworkTransport.SetBroadcastCredentials(hostId, key, version, subversion, out error);

        broadcastMode = BroadcastType.Client;
    }

    public override void StopBroadcasting()
    {
        try
        {
            if (broadcastMode == BroadcastType.Server)
            {
                NetworkTransport.StopBroadcastDiscovery();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Cannot stop broadcasting:\n" + e.ToString());
        }

        broadcastMode = BroadcastType.None;        
    }

    /// <summary>
    /// Walks every NetworkError value, converts each to a byte to compare with the raw code, and
    /// returns the name of the first match.
    /// </summary>
    string NetworkErrorToString(byte error)
    {
        System.Array errorValues = System.Enum.GetValues(typeof(NetworkError));

        for (int i = 0; i < errorValues.Length; ++i)
        {
            byte testErr = (byte)System.Convert.ChangeType(errorValues.GetValue(i), typeof(byte));

            if (testErr == error)
            {
                return ((NetworkError)errorValues.GetValue(i)).ToString();
            }
        }        
        return "Unknown error.";
    }

    void Update()
    {
        if (broadcastMode == BroadcastType.Client)
        {
            // These locals shadow the hostId field and receive whichever host produced the event.
            int hostId, connectionId, channelId;

            // Starts with a 1024-byte buffer. A message that is too long gets one retry at the
            // size the transport reports.
            int maxJunk = 1024;
            byte[] buffer = new byte[maxJunk];
            int bufferLength;
            byte error;

            NetworkEventType e = NetworkTransport.Receive(out hostId, out connectionId,
                                     out channelId, buffer, maxJunk, out bufferLength, out error);

            if (error != (byte)NetworkError.Ok)
            {
                if (error == (byte)NetworkError.MessageToLong)
                {
                    // MessageToLong error means buffer is too small            
                    maxJunk = bufferLength;
                    // bufferLength from the failed call holds the size needed, so the second
                    // Receive gets a buffer that large.
                    buffer = new byte[maxJunk];
                    e = NetworkTransport.Receive(out hostId, out connectionId, out channelId, buffer, maxJunk, out bufferLength, out error);
                }
                else
                {
                    Debug.LogError("Error broadcasting: " + NetworkErrorToString(error));
                }
            }

            // Each frame handles only one received event, and any event type other than a
            // broadcast is dropped here.
            if (e == NetworkEventType.BroadcastEvent)
            {
                string fromAddress;
                int port;
                byte broadcastError;

                NetworkTransport.GetBroadcastConnectionInfo(hostId, out fromAddress, out port, out broadcastError);

                if (broadcastError == (byte)NetworkError.Ok)
                {
                    // Copies the broadcast payload into buffer, up to maxJunk bytes.
                    NetworkTransport.GetBroadcastConnectionMessage(hostId, buffer, maxJunk, out bufferLength, out error);

                    object message;
                    try
                    {
                        message = ByteToObject(buffer);
                    }
                    catch (System.Exception)
                    {
                        // Bytes that hold no host's message are skipped.
                        return;
                    }

                    // Passes the sender's address, port and decoded message to onReceived
                    // subscribers.
                    InvokeOnReceivedMessage(fromAddress, port, message);
                }
                else
                {
                    Debug.Log("Strange error occur!", this);
                }
            }
        }
    }

    /// <summary>
    /// Stops a running host broadcast when the app closes.
    /// </summary>
    void OnApplicationQuit()
    {
        StopBroadcasting();
    }
}
