/*
 * Unity component that runs a test screen. On Start it collects four panels under the Canvas, sets
 * up the popup, database and connection singletons, and turns on the UI-control and progress
 * panels. On the first frame it shows the starting panel and syncs the dropdown. Each frame it
 * writes the connection state into the button label and advances the connection. Button handlers
 * forward to the connection or to TestUIControl, and on destroy it disconnects and saves the user
 * config.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 検査テストの表示を管理する
/// </summary>
public class TestManage : MonoBehaviour
{
    /// <summary>
    /// @brief 切り替え可能な検査テストの一覧
    /// </summary>
    private GameObject[] testTargets = null;

    /// <summary>
    /// @brief 起動時に選ばれている検査テスト
    /// </summary>
    public int initialTestIndex = 0;

    /// <summary>
    /// @brief 起動時の実行
    /// </summary>
    void Start()
    {
        var canvas = GameObject.Find("Canvas");
        // The array order sets the indices that OnChange and the dropdown use: 0 is TreeView, 1
        // UIControl, 2 Socket and 3 HevData. Transform.Find also finds inactive children, so
        // hidden panels are collected too.
        testTargets = new GameObject[] {
            canvas.transform.Find("TestTreeView").gameObject,
            canvas.transform.Find("TestUIControl").gameObject,
            canvas.transform.Find("TestSocket").gameObject,
            canvas.transform.Find("TestHevData").gameObject,
        };

        HevOptionPopup.Setup();
        MyDatabase.GetInstance().LoadDataDefault();
        HevConnect.Setup();

        // These panels stay on until the first Update calls OnChange, which hides every listed
        // panel but one. ProgressFrame is not in the list, so it stays on.
        canvas.transform.Find("TestUIControl").gameObject.SetActive (true);
        canvas.transform.Find("ProgressFrame").gameObject.SetActive (true);

        Input.imeCompositionMode = IMECompositionMode.Off;
    }

    /// <summary>
    /// Cleared on the first Update, so the panel choice runs once, after Start has filled
    /// testTargets.
    /// </summary>
    bool isFirst = true;

    /// <summary>
    /// @brief 毎フレーム実行される
    /// </summary>
    void Update()
    {
        if (isFirst)
        {
            isFirst = false;
            var canvas = GameObject.Find("Canvas");
            canvas.transform.Find("TestManage").GetComponent<TestManage>().OnChange (this.initialTestIndex);
            canvas.transform.Find("TestManage").Find("CanvasSortChanger").Find("TargetDropdown").GetComponent<Dropdown>().value = this.initialTestIndex;
        }

        var hevConnect = HevConnect.GetInstance();
        // The label resets to "未接続" every frame. Connected wins over an error, and an error shows
        // only when it is non-null.
        Text connectText = transform.Find("CanvasSortChanger").Find("HevConnectButton").Find("Text").GetComponent<Text>();
        connectText.text = "未接続";
        if (hevConnect.IsConnect)
        {
            connectText.text = "接続済み";
        }
        else if (hevConnect.connectErrorMessage != null)
        {
            connectText.text = hevConnect.connectErrorMessage;
        }

        // This runs after the label is set, so the label shows the state from before this frame's
        // update.
        hevConnect.Update();
    }

    /// <summary>
    /// @brief アプリケーション終了時の処理
    /// </summary>
    void OnDestroy()
    {
		// HEV接続中なら切断処理を実行する
		var hevConnect = HevConnect.GetInstance();
		if (hevConnect != null)
		{
			hevConnect.Destroy();
		}

		MyDatabase.GetInstance().SaveUserConfig();
	}
    public void OnChange(int index)
    {
        // Calls before Start return without change. An index outside 0 to 3 throws after every
        // panel is already hidden.
        if (testTargets == null)
        {
            return;
        }
        foreach (var target in testTargets)
        {
            target.SetActive(false);
        }
        testTargets[index].SetActive(true);
    }

    public void OnHevConnect()
    {
        var userConfig = DataStore.GetInstance().userConfig;
        // The user config chooses between a socket connection and a serial connection.
        if (userConfig.isSocket)
        {
            //socket
            HevConnect.GetInstance().Connect(userConfig.ipAddress, userConfig.port, userConfig.protocolType);
        }
        else
        {
            //serial
            HevConnect.GetInstance().ConnectSerial(userConfig.serialPort, userConfig.serialBaudrate);
        }
    }

    public void OnRequestAll()
    {
        HevConnect.GetInstance().RequestAll();
    }

    public void OnDirectMemoryRequest()
    {
        HevConnect.GetInstance().RequestDirectMemory();
    }
    public void OnDirectMemorySend()
    {
        HevConnect.GetInstance().SendDirectMemory(null);
    }

    public void OnLoadDefault ()
    {
        var canvas = GameObject.Find("Canvas");
        // Each of the three buttons passes its own pattern number, 1, 2 or 3.
        canvas.transform.Find("TestUIControl").GetComponent<TestUIControl> ().ResetPattern (1);
    }
    public void OnLoadDefault2 ()
    {
        var canvas = GameObject.Find("Canvas");
        canvas.transform.Find("TestUIControl").GetComponent<TestUIControl> ().ResetPattern (2);
    }
    public void OnLoadDefault3 ()
    {
        var canvas = GameObject.Find("Canvas");
        canvas.transform.Find("TestUIControl").GetComponent<TestUIControl> ().ResetPattern (3);
    }

    public void TestCoroutine ()
    {
        StartCoroutine (_TestCoroutine (10));
    }
    IEnumerator _TestCoroutine(int frame)
    {
        WaitForSeconds w = new WaitForSeconds(1);
        // Logs 10 down to 1, one second apart, reusing one wait object.
        while(frame>0)
        {
            Debug.Log(frame);
            yield return w;     // Coroutine内でのFlame待ち
            frame--;
        }
    }
}
