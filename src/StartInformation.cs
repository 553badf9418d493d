/*
 * Holds a pattern and input index, both starting at -1.
 */
using System.IO.Ports;
using System.Net.Sockets;
using UnityEngine;

public class StartInformation {
    public int patternID = -1;
    public int inputID = -1;
}
