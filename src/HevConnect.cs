/*
 * Keeps one shared link to the device over a socket or a serial port. It sends ASCII commands that
 * end in a carriage return, and the receive callback parses the carriage-return-separated replies
 * into DataStore. Three batch jobs advance one step per reply line: fetching every value, fetching
 * direct memory and sending direct memory. After each line the callback either sends the job's
 * next command or raises a result flag. Update does the periodic work: it resends a stalled fetch,
 * polls alarms, shows progress and results, re-requests a wanted pattern, and moves queued log
 * lines into the logs and MyDatabase. State touched from both sides is guarded by
 * loadProgressLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HevConnect
{
	/// <summary>
	/// Each receive fills this buffer from index 0, and the callback decodes only the first n bytes
	/// it reports.
	/// </summary>
	private const int BUFFER_SIZE = 65535;
	private byte[] receiveBuffer = new byte[BUFFER_SIZE];
	/// <summary>
	/// Holds decoded text that has not yet reached a carriage return; complete lines are cut from
	/// its front.
	/// </summary>
	private string receiveTextBuffer = "";
    private ConnectWrapper connect;

    private static HevConnect instance;

    /// <summary>
    /// Replies still expected from the last SendLooping batch, or -1 when none is tracked; each
    /// received line lowers it by one.
    /// </summary>
    private int sendLoopNum = -1;
    private DateTime lastSend = DateTime.Now;

	private const int LOG_LENGTH = 10;
	private const int FORMATTED_LOG_LENGTH = 1000;
	public List<string> sendLog = new List<string>();
	public List<string> receiveLog = new List<string>();
	/// <summary>
	/// Lines queued by Send and by the receive callback; Update moves them into the logs under the
	/// lock and then clears them.
	/// </summary>
	public List<string> sendLogAdder = new List<string>();
	public List<string> receiveLogAdder = new List<string>();
	public List<string> formattedLog = new List<string>();

	private DateTime lastAlarmPolling;

	/// <summary>
	/// Set from an o0dB reply; -1 means no reply has come since RequestLastPattern, so Update holds
	/// the callback back.
	/// </summary>
	private int newPatternID = -1;
	public delegate void ResponseLastPattern(int patternID);
	private ResponseLastPattern responseLastPattern;

	private int newInputID = -1;
	public delegate void ResponseLastInput(int inputID);
	private ResponseLastInput responseLastInput;

	/// <summary>
	/// Pattern the device should be on, or -1; Update resends the change every 2 s until an o0dB
	/// reply reports this ID.
	/// </summary>
	private int hopePattern = -1;
	private DateTime lastCheckPatternDatetime;

	/// <summary>
	/// Raised by the receive callback when the fetch finishes; Update shows the result and clears
	/// it.
	/// </summary>
	private bool flagRequestAllResultDoShow = false;
	private Dictionary<string, bool> requestAllFlags;
	private Dictionary<string, string> requestAllMessages;
	private DateTime lastRequestAllDateTime;
	public float RequestAllProgress
	{
		get
		{
			lock (loadProgressLock)
			{
				// Share of keys answered, or -1 when no fetch runs: 3 answered of 4 keys gives
				// 0.75.
				return requestAllFlags == null ? -1f : requestAllFlags.Count(keyValue => keyValue.Value) / (float) requestAllFlags.Count;
			}
		}
	}

	private bool flagRequestDirectMemoryResultDoShow = false;
	private Dictionary<string, bool> requestDirectMemoryFlags;
	private Dictionary<string, string> requestDirectMemoryMessages;
	public float RequestDirectMemoryProgress
	{
		get
		{
			lock (loadProgressLock)
			{
				return requestDirectMemoryFlags == null ? -1f : requestDirectMemoryFlags.Count(keyValue => keyValue.Value) / (float) requestDirectMemoryFlags.Count;
			}
		}
	}

	private readonly object loadProgressLock = new object();

	private bool flagSendDirectMemoryResultDoShow = false;
	private string[] sendDirectMemories;
	private int sendDirectMemoryStep = -1;
	public float SendDirectMemoryProgress
	{
		get
		{
			lock (loadProgressLock)
			{
				// The step counts lines already sent: 2 of 8 gives 0.25; it is -1 when no send
				// runs.
				return sendDirectMemoryStep < 0 ? -1f : sendDirectMemoryStep / (float) sendDirectMemories.Length;
			}
		}
	}

	/// <summary>
	/// Cleared after a successful connect; holds the exception text when connecting fails.
	/// </summary>
	public string connectErrorMessage;

	//初期化
	private HevConnect()
	{
		// Restores the most recent entries of each log from the database.
		sendLog = MyDatabase.GetInstance().GetLogSend(LOG_LENGTH);
		receiveLog = MyDatabase.GetInstance().GetLogReceive(LOG_LENGTH);
		formattedLog = MyDatabase.GetInstance().GetLogFormatted(FORMATTED_LOG_LENGTH);
	}

    //更新
    public void Update() 
    {
		// While connected, each call runs the periodic work; while not, it cancels any running job
		// with a failure message.
		ProgressFrame progressFrame = ProgressFrame.GetInstance();
		if (IsConnect)
		{
			DateTime now = DateTime.Now;
			// Time since the last alarm poll; polling waits until this exceeds 30 s.
			TimeSpan ts = now - lastAlarmPolling;
			// The receive thread marks the flags and clears the dictionary under the lock.
			lock (loadProgressLock)
			if (requestAllFlags != null)
			{
				// If no reply has advanced the fetch for 5 s, the request for the first unanswered
				// key is sent again; each matching reply also resets this timer.
				if ((DateTime.Now - lastRequestAllDateTime).TotalSeconds >= 5)
				{
					// First cannot fail here: once every key is answered, the callback sets the
					// dictionary to null under the same lock.
					var requestAllKey = requestAllFlags.First(keyValue => !keyValue.Value).Key;
					Send(requestAllMessages[requestAllKey]);
					lastRequestAllDateTime = System.DateTime.Now;
				}
			}
			else if (requestDirectMemoryFlags == null && sendDirectMemoryStep < 0 && ts.TotalSeconds > 30)
			{
				lastAlarmPolling = now;

				// The C and D replies set the fan and temperature alarm flags in the receive
				// callback.
				Send("#o0kC00000");
				Send("#o0kD00000");
			}
			if (requestAllFlags != null || requestDirectMemoryFlags != null || sendDirectMemoryStep >= 0) 
			{
				lock (loadProgressLock)
				{
					if (requestAllFlags != null)
					{
						progressFrame.Set($"一括取得中です\nしばらくお待ちください\n{requestAllFlags.Count(keyValue => keyValue.Value)}/{requestAllFlags.Count}", RequestAllProgress);
					}
					if (requestDirectMemoryFlags != null)
					{
						progressFrame.Set($"ダイレクトメモリの取得中です\nしばらくお待ちください\n{requestDirectMemoryFlags.Count(keyValue => keyValue.Value)}/{requestDirectMemoryFlags.Count}", RequestDirectMemoryProgress);
					}
					if (sendDirectMemoryStep >= 0)
					{
						progressFrame.Set($"ダイレクトメモリの送信中です\nしばらくお待ちください\n{sendDirectMemoryStep}/{sendDirectMemories.Length}", SendDirectMemoryProgress);
					}
				}
			}
			// Result flags are raised in the receive callback; the scene lookup, database save and
			// dialogs happen here instead.
			if (flagRequestAllResultDoShow)
			{
				flagRequestAllResultDoShow = false;
				// The layout editor wrote its old geometry over the loaded values of its pattern.
				GameObject testUIControl = GameObject.Find("TestUIControl");
				if (testUIControl != null)
				{
					testUIControl.GetComponent<TestUIControl>().ReloadPattern();
				}
				progressFrame.ShowResult("一括取得が完了しました");
			}
			if (flagRequestDirectMemoryResultDoShow)
			{
				flagRequestDirectMemoryResultDoShow = false;
				// The fetched lines are written to the database only once every address has
				// answered.
				MyDatabase.GetInstance().SaveDirectMemory();
				progressFrame.ShowResult("ダイレクトメモリの取得が完了しました");
			}
			if (flagSendDirectMemoryResultDoShow)
			{
				flagSendDirectMemoryResultDoShow = false;
				progressFrame.ShowResult("ダイレクトメモリの送信が完了しました\n本体を再起動します");
				// Closes the connection once the job's final command has gone out.
				Destroy();
			}

			// 自動更新防止機能
			if (hopePattern >= 0)
			{
				// Every 2 s the pattern change is sent again and the current pattern is read back;
				// the o0dB reply clears hopePattern once it matches.
				if ((DateTime.Now - lastCheckPatternDatetime).TotalMilliseconds >= 2000) 
				{
					lastCheckPatternDatetime = DateTime.Now;

					Send("#o0Db" + HevData.IntBodyFormated(hopePattern));
					Send("#o0dB00000");
				}
			}

			// New lines go to the front, newest first, and each log is then cut back to its limit:
			// 10 entries plus 3 new ones drop the 3 oldest.
			if (sendLogAdder.Count > 0 || receiveLogAdder.Count > 0)
			{
				lock (loadProgressLock) {
					sendLog.InsertRange(0, sendLogAdder);
					while (sendLog.Count > LOG_LENGTH) {
						sendLog.RemoveAt(sendLog.Count-1);
					}
					foreach (string text in sendLogAdder) {
						MyDatabase.GetInstance().LogSend(text);
					}

					receiveLog.InsertRange(0, receiveLogAdder);
					foreach (string text in receiveLogAdder) {
						MyDatabase.GetInstance().LogReceive(text);
					}
					while (receiveLog.Count > LOG_LENGTH) {
						receiveLog.RemoveAt(receiveLog.Count-1);
					}
					// One timestamp serves the whole batch; received lines are inserted after sent
					// ones, so they end up above them.
					var dt = DateTime.Now;
					formattedLog.InsertRange(0, sendLogAdder.Select(text => dt.ToString("yyyy.MM.dd HH:mm:ss")+" TX "+text));
					formattedLog.InsertRange(0, receiveLogAdder.Select(text => dt.ToString("yyyy.MM.dd HH:mm:ss")+" RX "+text));
					while (formattedLog.Count > FORMATTED_LOG_LENGTH) {
						formattedLog.RemoveAt(formattedLog.Count-1);
					}
					sendLogAdder.Clear();
					receiveLogAdder.Clear();
				}
			}
				
		}
		else
		{
			// With the link gone no reply can arrive, so any running job is cancelled and reported
			// as failed.
			if (requestAllFlags != null)
			{
				requestAllFlags = null;
				flagRequestAllResultDoShow = false;
				progressFrame.ShowResult("一括取得に失敗しました\nお手数おかけしますが\n再度接続して試行してください");
			}
			if (requestDirectMemoryFlags != null || flagRequestDirectMemoryResultDoShow)
			{
				requestDirectMemoryFlags = null;
				flagRequestDirectMemoryResultDoShow = false;
				progressFrame.ShowResult("ダイレクトメモリの取得に失敗しました\nお手数おかけしますが\n再度接続して試行してください");
			}
			if (sendDirectMemoryStep >= 0 || flagSendDirectMemoryResultDoShow)
			{
				sendDirectMemoryStep = -1;
				flagSendDirectMemoryResultDoShow = false;
				progressFrame.ShowResult("ダイレクトメモリの送信に失敗しました\nお手数おかけしますが\n再度接続して試行してください");
			}
		}

		// Each callback runs once, after the receive callback has stored a non-negative ID, and is
		// then cleared.
		if (responseLastPattern != null && newPatternID >= 0)
		{
			responseLastPattern(newPatternID);
			responseLastPattern = null;
		}
		if (responseLastInput != null && newInputID >= 0)
		{
			responseLastInput(newInputID);
			responseLastInput = null;
		}
	}

    //ネット接続
    public void Connect(string ipAddress, int port, ProtocolType protocolType)
    {
        // An existing link is closed before a new one is made.
        if (connect != null)
        {
            Destroy();
        }
        // The constructor waits for the connection, whose callback may run on another thread
        // before connect is assigned: OnConnected waits for this lock.
        lock (loadProgressLock)
            connect = new WrappedSocket(receiveBuffer, ipAddress, port, protocolType, OnConnected, OnReceiveCallback);
	}

    // //シリアルポート開通
    public void ConnectSerial(string port, int baudrate)
    {
        if (connect != null)
        {
            Destroy();
        }
		try {
			// OnConnected is called directly with null to start receiving and to send the initial
			// queries.
			connect = new WrappedSerial(receiveBuffer, port, baudrate, OnConnected, OnReceiveCallback);
			OnConnected(null);
		}
		catch (Exception e) {
			// Leaving connect null keeps IsConnect false.
			connect = null;
			connectErrorMessage = e.ToString();
		}
	}


	// サーバーへ送信
	public void Send(string sendData)
	{
		// Every command ends in a carriage return and is encoded as ASCII; the text is queued for
		// the logs, not written to them here.
		byte[] bytes = ASCIIEncoding.ASCII.GetBytes(sendData+"\r");
		connect.BeginSend(bytes);
		lock (loadProgressLock) {
			sendLogAdder.Add(sendData);
		}
	}
	public void Send(string[] sendData)
	{
		// Joining with carriage returns sends several commands in one write, each still
		// terminated.
		Send(string.Join("\r", sendData));
	}

	/// <summary>
	/// Sends a batch only when replies to the previous one have all arrived, or when 5 s have
	/// passed since it was sent. sendLoopNum is set to the command count and each received line
	/// lowers it: after 3 commands, 3 reply lines bring it to 0 and the next call sends. These
	/// sends are not logged.
	/// </summary>
	public void SendLooping(string[] sendData)
	{
		string joinedSendData = string.Join("\r", sendData);
		if ((DateTime.Now - lastSend).TotalMilliseconds >= 5000)
		{
			sendLoopNum = -1;
		}
		if (sendLoopNum <= 0)
		{
			sendLoopNum = sendData.Length;
			byte[] bytes = ASCIIEncoding.ASCII.GetBytes(joinedSendData+"\r");
			connect.BeginSend(bytes);
			lastSend = DateTime.Now;
		}
	}

	public void SendTestPattern(int testPatternID)
	{
		Send("#o0Fa"+HevData.IntBodyFormated(testPatternID));
	}

	public void SendTitleString(int inputID, string title)
	{
		// The title is padded with spaces to at least 32 characters; PadRight never shortens a
		// longer one.
		Send("#"+HevData.RewriteInputID("i0Fc", inputID)+title.PadRight(32,' '));
	}

	public void SavePattern(int patternID)
	{
		// DataStore records the save before the command goes out.
		DataStore.GetInstance().EditSaved(patternID);
		Send("#"+HevData.RewritePatternID("p0Ea", patternID, 4)+HevData.IntBodyFormated(patternID));
	}

	public void RequestLastPattern(ResponseLastPattern responseLastPattern)
	{
		// Resetting to -1 keeps a stale ID from reaching the new callback before the reply
		// arrives.
		this.newPatternID = -1;
		this.responseLastPattern = responseLastPattern;
		// patternIDの取得
		Send("#o0dB00000");
	}

	public void RequestLastInput(ResponseLastInput responseLastInput)
	{
		this.newInputID = -1;
		this.responseLastInput = responseLastInput;
		// inputIDの取得
		Send("#o0dA00000");
	}

	public void ChangeSwitch(int inputID)
	{
		// The device numbers inputs from 1: inputID 2 sends +0003.
		Send("#o0Da+000"+(inputID+1));
	}

	// 接続状態かどうか
	public bool IsConnect { get { return connect != null && connect.IsConnect; } }

	public void ChangePattern(int patternID)
	{
		// Remembering the wanted pattern makes Update repeat the command until the device reports
		// it.
		hopePattern = patternID;
		lastCheckPatternDatetime = DateTime.Now;

		Send("#o0Db"+HevData.IntBodyFormated(patternID));
	}

	public void ResetPattern(int patternID)
	{
		Send("#"+HevData.RewritePatternID("p0Ec", patternID, 4)+"+0001");
	}

	public void CopyPattern(int fromPatternID, int toPatternID)
	{
		HevData hevData = DataStore.GetInstance().data;
		var patternDataStack = hevData.patternDataStack;
		// Only pattern keys are copied; their second character is the pattern digit. A key "p3Bc"
		// copied to pattern 5 becomes "p5Bc". This assumes single-digit pattern IDs.
		foreach (var keyValue in hevData.data.Where(keyValue => { return keyValue.Key[0] == 'p' && int.Parse(keyValue.Key[1].ToString()) == fromPatternID; }).ToArray())
		{
			var copiedKey = keyValue.Key[0].ToString() + toPatternID.ToString() + keyValue.Key[2].ToString() + keyValue.Key[3].ToString();
			// The copy goes into both stores before the device is told to copy.
			patternDataStack[copiedKey] = keyValue.Value;
			hevData.data[copiedKey] = keyValue.Value;
		}

		Send("#"+HevData.RewritePatternID("p0Ea", fromPatternID, 4)+HevData.IntBodyFormated(toPatternID));
	}


	// 一括取得
	public void RequestAll()
	{
		// Creates one flag and one request message per DataStore key. Only the first request is
		// sent here; each reply line sends the next unanswered one, and Update resends after 5 s
		// of silence.
		var requestAllKeys = DataStore.GetInstance().Data.Keys.ToList();
		requestAllMessages = new Dictionary<string, string>();
		requestAllFlags = new Dictionary<string, bool>();
		foreach (var requestAllKey in requestAllKeys)
		{
			requestAllFlags[requestAllKey] = false;
			requestAllMessages[requestAllKey] = "#"+HevData.ToRequestGet(requestAllKey)+"00000";
		}
		Send(requestAllMessages[requestAllKeys[0]]);
		lastRequestAllDateTime = System.DateTime.Now;
		flagRequestAllResultDoShow = false;
	}

	// ダイレクトメモリ
	public void RequestDirectMemory()
	{
		// Every known address starts unanswered; a single #m1mR+9999 request is sent, and each
		// m1Mw reply marks its address. The job ends when a reply leaves no address unanswered.
		var requestDirectMemoryKeys = DataStore.GetInstance().directMemory.data.Keys.ToList();
		requestDirectMemoryMessages = new Dictionary<string, string>();
		requestDirectMemoryFlags = new Dictionary<string, bool>();
		foreach (var requestDirectMemoryKey in requestDirectMemoryKeys)
		{
			requestDirectMemoryFlags[requestDirectMemoryKey] = false;
			requestDirectMemoryMessages[requestDirectMemoryKey] = "#m1mR+"+requestDirectMemoryKey;
		}
		Send("#m1mR+9999");
		flagRequestDirectMemoryResultDoShow = false;
	}

	// ダイレクトメモリ
	public void SendDirectMemory(string path = null)
	{
		// Without a path the stored direct-memory lines are resent; with one, each line of the
		// file is one command. The first line is sent here, moving the step to 1, and each reply
		// sends the next.
		if (path == null) {
			var data = DataStore.GetInstance().directMemory.data;
			sendDirectMemories = data.Values.ToArray();
		} else {
			sendDirectMemories = File.ReadAllLines(path);
		}
		sendDirectMemoryStep = 0;
		Send(sendDirectMemories[sendDirectMemoryStep++]);
		flagSendDirectMemoryResultDoShow = false;
	}

	public void Destroy()
    {
		// With connect null IsConnect is false, so the next Update cancels any running job.
		if (connect != null) {
			connect.Destroy();
		}
        connect = null;
	}

	// 接続完了
	private void OnConnected(IAsyncResult ar)
	{
		// After connecting, receiving starts and the current input and pattern are queried, so
		// startInformation and the pending callbacks get them.
		lock (loadProgressLock)
		try
		{
			// 本当はsocketがttl切れを起こすのを検知したいけどできないから接続時に初期化処理
			connect.EndConnect(ar);
			connect.BeginReceive();
			Debug.Log("ソケット接続完了");

			Send("#o0dA00000");		// inputIDの取得
			Send("#o0dB00000");		// patternIDの取得
			connectErrorMessage = null;
		}
		catch (Exception e)
		{
			// 本体接続失敗
			connectErrorMessage = e.Message;
			Debug.LogWarning(connectErrorMessage);
		}
	}

	// 受信完了
	private void OnReceiveCallback(IAsyncResult ar)
	{
		lock (loadProgressLock) {
			// The text is taken before the next receive refills the buffer from its start; that
			// receive is started before parsing, so data keeps arriving. Zero bytes means the link
			// was closed: no receive follows.
			int n = connect.EndReceive(ar);
			if (n <= 0) return;
			var text = Encoding.ASCII.GetString (receiveBuffer, 0, n);
			connect.BeginReceive();

			receiveTextBuffer += text;

			// Handles every complete line in the text buffer; a partial line waits for the next
			// receive.
			while (true)
			{
				// 受信バッファ内に\r区切りがあるか調べる
				var index = receiveTextBuffer.IndexOf('\r');
				// 受信バッファ内にデータが存在しなかった場合は受信データの処理を終える
				if (index < 0)
				{
					return;
				}
				// 受信バッファ内にデータが存在した場合は処理続行
				// データ送信ループが回ってるかもしれないからその場合は順番を調節する
				if (sendLoopNum >= 0)
				{
					sendLoopNum--;
				}
				// 受信バッファから解析対象の文字列(\r区切り単位)を取り出す
				bool flagReturnEnd = false;
				try
				{
					var getData = receiveTextBuffer.Substring (0, index);
					Debug.Log("受信完了:"+getData);
					receiveLogAdder.Add(getData);

					// #TA and #T1 lines skip parsing but still advance the batch jobs in finally.
					if (getData != "#TA" && getData != "#T1")
					{
						// Characters 1 to 4 are the command code, turned into the DataStore key
						// form.
						var requestKey = HevData.ToRequestSet(getData.Substring(1, 4));
						var data = DataStore.GetInstance().Data;
						var patternDataStack = DataStore.GetInstance().data.patternDataStack;
						if (requestKey == "m1Mw") 
						{
							// The address is characters 6 to 9, and the whole line is stored, so
							// SendDirectMemory can resend it unchanged.
							var address = getData.Substring(6, 4);
							DataStore.GetInstance().directMemory.data[address] = getData;
							if (requestDirectMemoryFlags != null) 
							{
								requestDirectMemoryFlags[address] = true;
							}
						}
						else if (getData.Substring(1, 3) == "o0d")
						{
							// The five characters from index 5 are the ID; startInformation keeps
							// only the first value, while newInputID and newPatternID take every
							// one.
							int id = int.Parse(getData.Substring(5, 5));
							StartInformation startInformation = DataStore.GetInstance().startInformation;
							if (getData[4] == 'A')
							{
								if (startInformation.inputID < 0)
								{
									startInformation.inputID = id;
								}
								newInputID = id;
							}
							else if (getData[4] == 'B')
							{
								if (startInformation.patternID < 0)
								{
									startInformation.patternID = id;
								}
								newPatternID = id;

								// The device now shows the wanted pattern, so Update stops
								// resending.
								if (hopePattern >= 0 && hopePattern == id)
								{
									hopePattern = -1;
								}
							}
						}
						else if (getData.Substring(1, 3) == "o0k")
						{
							// Any body other than +0000 counts as an alarm. These replies answer
							// no job command, so flagReturnEnd keeps them from advancing the jobs.
							var isAlarm = getData.Substring(5, 5) != "+0000";
							if (getData[4] == 'C')
							{
								DataStore.GetInstance().alarmData.fan = isAlarm;
							}
							else if (getData[4] == 'D')
							{
								DataStore.GetInstance().alarmData.temperature = isAlarm;
							}

							flagReturnEnd = true;
						}
						else if (data.ContainsKey(requestKey))
						{
							// The value is everything after the code; a matching reply marks the
							// key done and restarts the 5 s retry timer.
							var value = getData.Substring(5);
							if (requestAllFlags != null) {
								requestAllFlags[requestKey] = true;
								lastRequestAllDateTime = System.DateTime.Now;
							}
							try 
							{
								data[requestKey] = value;
								patternDataStack[requestKey] = value;
							}
							// ダブルで同じキーでkeyerrorになることがあるので
							catch(Exception e)
							{
								Debug.Log(e);
								// Rethrown so the outer catch logs it; the line is still dropped
								// from the buffer.
								throw e;
							}
						}
					}
				}
				catch(Exception e)
				{
					// A line that can't be parsed is logged and dropped; the lines after it are
					// still handled.
					Debug.LogError(e);
				}
				finally
				{
					// 次の受信対象を\rから次へずらして受信バッファから、完了したレスポンスを削除する
					if(!flagReturnEnd) 
					{
						if (requestDirectMemoryFlags != null) 
						{
							try{
								// Only the check matters: First throws when no address is
								// unanswered, which ends the job.
								var requestKey = requestDirectMemoryFlags.First(keyValue => !keyValue.Value).Key;
							}
							catch(InvalidOperationException) {
								requestDirectMemoryFlags = null;
								flagRequestDirectMemoryResultDoShow = true;
							}
						}
						if (requestAllFlags != null) 
						{
							try 
							{
								// Each reply line sends the next unanswered request; when none
								// remains, First throws and the job ends.
								var requestKey = requestAllFlags.First(keyValue => !keyValue.Value).Key;
								Send(requestAllMessages[requestKey]);
							}
							catch(InvalidOperationException) {
								requestAllFlags = null;
								flagRequestAllResultDoShow = true;
							}
						}
						if (sendDirectMemoryStep >= 0)
						{
							if (sendDirectMemoryStep < sendDirectMemories.Length)
							{
								Send(sendDirectMemories[sendDirectMemoryStep++]);
							}
							else 
							{
								sendDirectMemoryStep = -1;
								Send("#o0Hb+0001");
								flagSendDirectMemoryResultDoShow = true;
							}
						}
					}
					// Drops the handled line and its carriage return; text after it stays for the
					// next pass.
					receiveTextBuffer = receiveTextBuffer.Substring (index+1);
				}
			}
		}
	}

	public static HevConnect GetInstance()
	{
		// Null until Setup has run.
		return instance;
	}

	public static void Setup()
	{
		// Each call replaces the shared instance with a new one.
		instance = new HevConnect();
	}
}
