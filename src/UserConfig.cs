/*
 * Bundles socket settings (address, port, protocol), serial settings (port name, baud rate), a
 * flag naming the socket case, and a backup data path; the constructor copies each argument into a
 * public field.
 */
using System.Net.Sockets;
using UnityEngine;

public class UserConfig
{
    public bool isSocket;

    public string ipAddress;
    public int port;
    public ProtocolType protocolType;

    public string serialPort;
    public int serialBaudrate;

    public string backupDataPath;

    public UserConfig(bool isSocket, string ipAddress, int port, ProtocolType protocolType, string serialPort, int serialBaudrate, string backupDataPath) {
        this.isSocket = isSocket;

        this.ipAddress = ipAddress;
        this.port = port;
        this.protocolType = protocolType;

        this.serialPort = serialPort;
        this.serialBaudrate = serialBaudrate;

    	this.backupDataPath = backupDataPath;
    }
}
