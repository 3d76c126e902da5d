/*
 * Draws an immediate-mode networking panel in the top-left 500 by 500 area. While neither server
 * nor client, it offers a button that starts a server on port 44004 for up to 32 connections and a
 * button that connects to the host typed in the text field on the same port. Once connected, it
 * shows Spawn, Hide and Destroy buttons whose handlers are empty.
 */
using UnityEngine;

namespace DummyStuffs
{
    public class DummyNetStart : MonoBehaviour
    {
        private string hostIP = "localhost";

        // Use this for initialization
        void Start()
        {

        }

        void OnGUI()
        {
            GUILayout.BeginArea(new Rect(0, 0, 500, 500));

            if (!Network.isServer && !Network.isClient)
            {
                if (GUILayout.Button("Server"))
                {
                    // The third argument turns NAT punch-through off.
                    Network.InitializeServer(32, 44004, false);
                }

                GUILayout.BeginHorizontal();
                if (GUILayout.Button("Connect"))
                {
                    Network.Connect(hostIP, 44004);
                }
                hostIP = GUILayout.TextField(hostIP);
                GUILayout.EndHorizontal();
            }
            else 
            {
                GUILayout.BeginHorizontal();
                if (GUILayout.Button("Spawn"))
                {
                }
                if (GUILayout.Button("Hide"))
                {
                }
                if (GUILayout.Button("Destroy"))
                {
                }
                GUILayout.EndHorizontal();
            }

            GUILayout.EndArea();
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
