/*
 * Keeps a single scene-wide NetworkDiscovery, reachable through Instance, and passes LAN host
 * broadcasts on to NetStart while running as a client. Awake registers before Initialize runs, and
 * the first registered instance stays.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetDiscovery : NetworkDiscovery
{
    protected static NetDiscovery instance;

    public static NetDiscovery Instance
    {
        get { return instance; }
    }

    protected static void Register(NetDiscovery netDiscovery)
    {
        if (Instance)
        {
            // A later duplicate is destroyed and instance keeps pointing at the first one.
            Debug.LogError("All ready has a " + Instance.GetType().Name + " in the scene. Removing newer instance...");
            DestroyImmediate(netDiscovery);
            return;
        }

        instance = netDiscovery;
    }

    private void Awake()
    {
        Register(this);
        Initialize();
    }

    // If host gets found
    public override void OnReceivedBroadcast(string fromAddress, string data)
    {
        // Broadcasts are only forwarded in client mode and are dropped when no NetStart exists.
        if (isClient)
        {
            if (NetStart.Instance)
            {
                // If instance of NetStart exists in scene send data anyway
                NetStart.Instance.LANHostFound(fromAddress, data);
            }
        }
    }
}
