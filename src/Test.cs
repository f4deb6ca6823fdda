using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Test : MonoBehaviour
{
    const int listenPort = 11000;

    IEnumerator Start()
    {
        // Receive blocks the main thread until a datagram arrives on port 11000, so the game
        // freezes between broadcasts.
        UdpClient listener = new UdpClient(listenPort);
        IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, listenPort);
 
        while (true)
        {
            print("Waiting for broadcast");
            byte[] bytes = listener.Receive(ref groupEP);
 
            print($"Received broadcast from {groupEP} :");
            print($" {Encoding.ASCII.GetString(bytes, 0, bytes.Length)}");
            yield return null;
        }
    }
}
