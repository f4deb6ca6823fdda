/*
 * Listens for UDP datagrams on port 11000 from any address inside a coroutine, printing each
 * sender and the bytes decoded as ASCII; the socket closes when the object is destroyed.
 */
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
    UdpClient listener;

    IEnumerator Start()
    {
        // Frames go on while no datagram waits on port 11000; Receive runs only once one has arrived.
        listener = new UdpClient(listenPort);
        IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, listenPort);
 
        while (true)
        {
            print("Waiting for broadcast");
            while (listener.Available == 0) yield return null;
            // groupEP is passed by ref and overwritten with the sender's endpoint, which the next
            // print shows.
            byte[] bytes = listener.Receive(ref groupEP);
 
            print($"Received broadcast from {groupEP} :");
            print($" {Encoding.ASCII.GetString(bytes, 0, bytes.Length)}");
            // Yields one frame after each message, so a frame handles at most one datagram.
            yield return null;
        }
    }

    void OnDestroy()
    {
        listener?.Close();
    }
}
