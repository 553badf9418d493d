/*
 * Puts a TCP or UDP socket and a serial port behind ConnectWrapper, so callers send and receive
 * the same way over either link. Both fill a receive buffer supplied by the caller and signal
 * through the caller's receive callback, after which EndReceive returns the byte count. The socket
 * uses the .NET Begin/End calls. The serial version checks the device with a ping handshake and
 * then reads on its own background thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using System.IO.Ports;
using System.IO;
using System.Text;
using System.Threading;

abstract public class ConnectWrapper {
    abstract public bool IsConnect { get; }
    abstract public void EndConnect(IAsyncResult ar);
    abstract public void Destroy();
    abstract public void BeginSend(byte[] byteData);
    abstract public void BeginReceive();
    abstract public int EndReceive(IAsyncResult ar);
}

// 普通は毎回受信が戻る
// 振らなければ次からコールバックが来ない
public class WrappedSocket: ConnectWrapper {

    private Socket socket;

    /// <summary>
    /// Owned by the caller and reused for every receive, so each read overwrites it from index 0.
    /// </summary>
    private byte[] receiveBuffer;

    private Action<IAsyncResult> OnReceiveCallback;

    public WrappedSocket(byte[] receiveBuffer, string ipAddress, int port, ProtocolType protocolType, Action<IAsyncResult> OnConnected, Action<IAsyncResult> OnReceiveCallback) {

        this.receiveBuffer = receiveBuffer;
        this.OnReceiveCallback = OnReceiveCallback;

        // プロトコルで判別できそう
        if (protocolType == ProtocolType.Tcp) {
            // Create the Socket object.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, protocolType);
        } else {
            // Create the Socket object.
            socket = new Socket(SocketType.Dgram, protocolType);
        }

        // Create an IPEndPoint for the socket.
        IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
        // Blocks the calling thread for up to 5000 ms. On timeout, the socket is destroyed and
        // connectErrorMessage is set on HevConnect.
        IAsyncResult result = socket.BeginConnect(ipEndPoint, new AsyncCallback(OnConnected), null);
        if (!result.AsyncWaitHandle.WaitOne(5000, false)) {
            Destroy();
            HevConnect.GetInstance().connectErrorMessage = "ソケット通信がタイムアウトしました";
        }
        // Mono completes a datagram connect at once and never calls back: the handler runs on the pool.
        else if (result.CompletedSynchronously && protocolType != ProtocolType.Tcp) ThreadPool.QueueUserWorkItem(_ => OnConnected(result));
    }

    public override void EndConnect(IAsyncResult ar) {
        // Finish the connection.
        socket.EndConnect(ar);
    }

    public override void Destroy() {
        if (socket != null) {
            try {
                // Shutdown throws on a socket that never connected; the empty catch lets Destroy
                // still close the socket and clear the field.
                socket.Shutdown(SocketShutdown.Both);
            }
            catch {
            }
            // Disconnect
            socket.Close();
            Debug.Log("ソケット終了");
        }
        // Nulling the field makes IsConnect false; a second call only clears the field again.
        socket = null;
    }

    public override bool IsConnect {
        get {
            return socket != null && socket.Connected;
        }
    }

    // 毎回リセットされて求める
    public override void BeginReceive() {
        // Fills receiveBuffer from offset 0 up to its full length; EndReceive on the same
        // IAsyncResult gives the number of bytes that arrived.
        socket.BeginReceive(receiveBuffer, 0,
            receiveBuffer.Length,
            0,
            new AsyncCallback(OnReceiveCallback), null);
    }

    public override void BeginSend(byte[] byteData) {
        //　先頭アドレス、バイト数
        socket.BeginSend(byteData, 0,
            byteData.Length,
            SocketFlags.None,
            OnSendCallback,
            null);
    }

    public override int EndReceive(IAsyncResult ar) {
        return socket.EndReceive(ar);
    }

    private void OnSendCallback(IAsyncResult ar) {
        socket.EndSend(ar);
    }

    private void OnSendLoopingCallback(IAsyncResult ar) {
        socket.EndSend(ar);
    }
}

public class WrappedSerial : ConnectWrapper {

    bool working = false;
    byte[] receiveBuffer;
    Thread thread = null;

    Action<IAsyncResult> OnConnected;
    Action<IAsyncResult> OnReceiveCallback;

    SerialPort serialPort = null;
    /// <summary>
    /// Characters read by the thread since the last EndReceive; null when nothing is pending.
    /// </summary>
    string buffer;

    public WrappedSerial(byte[] receiveBuffer, string port, int baudrate, Action<IAsyncResult> OnConnected, Action<IAsyncResult> OnReceiveCallback) {

        this.receiveBuffer = receiveBuffer;

        this.OnConnected = OnConnected;
        this.OnReceiveCallback = OnReceiveCallback;
        serialPort = new SerialPort();

        // ReadChar waits at most one second. This limits the wait for each handshake character and
        // how long Destroy waits for the reading thread.
        serialPort.ReadTimeout = 1000;
        serialPort.WriteTimeout = 10000;

        //シリアルポートの終端文字
        serialPort.NewLine = "\r";

        serialPort.PortName = port;
        serialPort.BaudRate = baudrate;
        serialPort.RtsEnable = true;
        serialPort.Open();

        if (!serialPort.IsOpen) {
            Destroy();
            throw new Exception("シリアル接続に失敗しました");
        }

        bool isAcceptable = false;
        string checkBuffer = "";
        // The reply is read one character at a time, up to five, and the text read so far must
        // equal one of the two accepted strings exactly. Any other text fails, even when it ends
        // with an accepted string.
        serialPort.Write("#ping\r");
        try {
            for (int i = 0; i < 5; ++i) {
                checkBuffer += ((char)serialPort.ReadChar()).ToString();
                if (checkBuffer == "#TA\r" || checkBuffer == "#T1\r") {
                    isAcceptable = true;
                    break;
                }
            }
        }
        catch (TimeoutException) {
            // No answer in time: the port is closed before the timeout is passed on.
            Destroy();
            throw;
        }

        // Reached when five characters arrived without forming an accepted reply; the port is
        // closed before the exception is thrown.
        if (!isAcceptable) {
            Destroy();
            throw new Exception("HEVではない端末に接続しようとしました");
        }

        working = true;
        //スレッド作成
        thread = new Thread(new ThreadStart(Update));
        //バックグラウンド動作
        thread.IsBackground = true;
        //スレッド開始
        thread.Start();
    }

    public void Update() {
        while (working) {
            try {
                // Each character is appended and reported at once, so the callback runs once per
                // character, with a null result that EndReceive ignores.
                buffer += ((char)serialPort.ReadChar()).ToString();
                OnReceiveCallback(null);
            }
            catch (TimeoutException) {
                // ignore timeout and continue
            }
        }
    }

    public override void Destroy() {
        // Ends the loop and waits for the thread, up to about one read timeout, so that the port
        // is closed only after the thread has stopped reading. During the handshake no thread
        // exists yet, so only the port is closed.
        if (thread != null) {
            working = false;
            thread.Join();
        }
        if (serialPort != null) {
            serialPort.Close();
        }
        serialPort = null;
    }

    public override void EndConnect(IAsyncResult ar) {

    }

    public override bool IsConnect {
        get {
            return serialPort != null && serialPort.IsOpen;
        }
    }

    public override void BeginSend(byte[] byteData) {
        // Writes synchronously and can block up to the 10-second WriteTimeout.
        serialPort.Write(byteData, 0, byteData.Length);
    }

    /// <summary>
    /// Empty, because the background thread reads continuously.
    /// </summary>
    public override void BeginReceive() {

    }

    public override int EndReceive(IAsyncResult ar) {
        if (buffer != null) {
            // Hands over all pending characters as ASCII bytes, copied to the start of
            // receiveBuffer, then clears the text. The pending text must fit in the buffer, or
            // Array.Copy throws.
            var bytes = Encoding.ASCII.GetBytes(buffer);
            Array.Copy(bytes, receiveBuffer, bytes.Length);
            buffer = null;
            return bytes.Length;
        }
        return 0;
    }
}
