/*
 * Runs application-wide behavior: the single-instance check, window and theme setup, connection
 * state, alarm display and shutdown. Start sets up the popup, the database defaults and the
 * connection singleton in that order, and Update then drives HevConnect every frame. Update also
 * reads the start information until the device reports a valid input and pattern. It flips control
 * interactability when the connection state changes, closes the option popup on an outside click
 * and shows the alarm labels. selectedInputNumber and selectedPatternNumber are the shared
 * selection that the other screen managers read and write.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// アプリの操作を管理する、主に全体の処理を司る
/// </summary>
public class MainManager : MonoBehaviour
{
    /// <summary>
    /// Starts true so the first frame without a connection runs the disconnected branch of Update
    /// and sets the controls.
    /// </summary>
    private bool buttonsFlag = true;        // ボタンの有効切り替え
    public GameObject[] tabBgObjects;
    public static Color darkColor;

    public GameObject quitConfirmPanel;     // アプリ終了の確認パネル
    public GameObject normalMessageLabel;           //接続している時の通常メッセージ
    public GameObject notConnectedMessageLabel;     //未接続時のメッセージ
    public GameObject fanAlermLabel;        // ファン異常通知テキスト
    public GameObject temperatureAlermLabel;    // 温度異常通知テキスト
    public GameObject alermNotificationImage;       // アラーム通知のイメージ
    public InputField commandInputField;     // ユーザーコマンド入力欄
    private float timeElapsed = 0;
    private int count = 0;
    private float timeOut = 1.0f;

    /// <summary>
    /// Set only by LoadAllPatterns.
    /// </summary>
    public bool isPatternLoaded = false;                // パターンデータが読み込まれたかのフラグ
    public GameObject allPatternLoadConfirmPanel;       // パターンデータ読み込み確認パネル

    public GameObject sendHistoryPanel;             // 送信コマンド履歴のパネル
    public GameObject recieveHistoryPanel;          // 受信コマンド履歴のパネル
    public GameObject logHistoryPanel;              // 統合ロギングのパネル

    public Button[] btnTrueDuringConnect;       //接続中true
    public Button[] btnFalseDuringConnect;      //接続中false
    public InputField[] connectOptionInputs;
    public Dropdown[] connectOptionDrops;

    /// <summary>
    /// 起動時のIndexを読み取るためのフラグ
    /// </summary>
    private bool onceFlag = false;

    /// <summary>
    /// Filled from the device's start information, then changed by the screen managers; the live
    /// screen treats it as 1-based.
    /// </summary>
    public int selectedInputNumber;
    /// <summary>
    /// 0 means no pattern is selected.
    /// </summary>
    public int selectedPatternNumber;

    public LayoutSetManager layoutSetManager;       //レイアウト設定画面制御
    public LiveOperationManager liveOperationManager;   //ライブオペレーション画面制御
    public HevLogger logger;                            //情報出力画面制御
    public NetSetBackUpTabManager netSetBackUpTabManager;   //ネットワーク設定・バックアップ画面制御
    public SequenceSetManager sequenceSetManager;   //シーケンス設定画面制御
    public GameObject serialPanel;
    public Text versionText;

    //Windowsの最大化最小化
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    public static extern bool ShowWindowAsync(int hWnd, int nCmdShow);

    private void Awake()
    {
        // The check counts this process too, so more than one match means another copy is running.
        // Application.Quit does not end this method, so the rest of Awake still runs.
        if (IsDuplicated())
        {
            Application.Quit();
        }

        serialPanel.SetActive(false);

        // unityのversion番号をソフトウェアのversion番号と統一
        serialPanel.SetActive(true);
        // The label takes its number from Application.version, the player's version setting.
        string bundleVersion = Application.version;
        versionText.text = "HEV-U41 Ver." + bundleVersion;
    }

    void Start()
    {
        // The window is maximized only in a windowed build, never in the editor.
        if (!Screen.fullScreen && !Application.isEditor)
        {
            ShowWindowAsync(GetActiveWindow().ToInt32(), 3); //全画面表示
        }
        // The colors must be set before ChangeDarkMode, which paints the backgrounds and labels
        // with them.
        darkColor = new Color(64f / 255f, 64f / 255f, 64f / 255f, 1f);
        lightColor = new Color(192f / 255f, 192f / 255f, 192f / 255f, 1f);
        CheckDarkMode();
        ChangeDarkMode(isDarkMode);
        quitConfirmPanel.SetActive(false);
        // Loggerをセット
        logger = GameObject.Find("HevLogger").GetComponent<HevLogger>();
        HevOptionPopup.Setup();
        MyDatabase.GetInstance().LoadDataDefault();
        // Setup runs here, before the first Update, which calls HevConnect.GetInstance every
        // frame.
        HevConnect.Setup();
    }

    // Update is called once per frame
    void Update()
    {
        if (HevConnect.GetInstance().IsConnect)
        {
            //一度だけ初期indexを受け取る
            if (!onceFlag)
            {
                StartInformation start = DataStore.GetInstance().startInformation;
                selectedInputNumber = start.inputID;
                // A negative pattern ID keeps the current selection. The reading repeats on each
                // connected frame until the input is at least 1 and the pattern at least 0.
                if (start.patternID >= 0)
                {
                    selectedPatternNumber = start.patternID;
                }

                if (start.inputID >= 1 && start.patternID >= 0)
                {
                    onceFlag = true;
                }
            }

            //接続しているかつボタンがまだ有効になっていなければ
            if (!buttonsFlag)
            {
                buttonsFlag = true;
                foreach (Button b in btnTrueDuringConnect) b.interactable = true;
                foreach (Button b in btnFalseDuringConnect) b.interactable = false;
                foreach (InputField b in connectOptionInputs) b.interactable = false;
                foreach (Dropdown d in connectOptionDrops) d.interactable = false;
            }
        }
        else if (buttonsFlag)
        {
            buttonsFlag = false;
            foreach (Button b in btnTrueDuringConnect) b.interactable = false;
            foreach (Button b in btnFalseDuringConnect) b.interactable = true;
            foreach (InputField b in connectOptionInputs) b.interactable = true;
            foreach (Dropdown d in connectOptionDrops) d.interactable = true;
        }

        // Scales the mouse position to canvas reference units: with a reference width of 1920 on a
        // 960-pixel-wide screen, x is doubled.
        Vector2 res = GameObject.Find("Canvas").GetComponent<CanvasScaler>().referenceResolution;

        var mousePos = new Vector2(res.x / Screen.width * Input.mousePosition.x,
                                   res.y / Screen.height * Input.mousePosition.y);

        var hevOptionPopup = HevOptionPopup.GetInstance();
        // A left click outside an open option popup closes it.
        if (Input.GetMouseButtonDown(0) && hevOptionPopup.GetActive() && !hevOptionPopup.IsMouseInCheck(mousePos))
            hevOptionPopup.SetActive(false, -1, -1);

        // The connection is updated from here every frame, whether connected or not.
        HevConnect.GetInstance().Update();

        // アラートのポップアップ
        AlarmData alarmData = DataStore.GetInstance().alarmData;
        if (HevConnect.GetInstance().IsConnect)
        {
            notConnectedMessageLabel.SetActive(false);
            //ファン異常・温度異常時にアラームマークを表示
            if (alarmData.fan || alarmData.temperature)
            {
                normalMessageLabel.SetActive(false);
                alermNotificationImage.SetActive(true);
                if (alarmData.fan)
                {
                    fanAlermLabel.SetActive(true);
                    logger.IndicateFanAlerm();
                }
                else
                {
                    fanAlermLabel.SetActive(false);
                }
                if (alarmData.temperature)
                {
                    temperatureAlermLabel.SetActive(true);
                    logger.IndicateTemperatureAlerm();
                }
                else
                {
                    temperatureAlermLabel.SetActive(false);
                }
            }
            else
            {
                normalMessageLabel.SetActive(true);
                fanAlermLabel.SetActive(false);
                temperatureAlermLabel.SetActive(false);
                alermNotificationImage.SetActive(false);
            }
        }
        else
        {
            notConnectedMessageLabel.SetActive(true);
            normalMessageLabel.SetActive(false);
            fanAlermLabel.SetActive(false);
            temperatureAlermLabel.SetActive(false);
            alermNotificationImage.SetActive(false);
        }

    }

    /// <summary>
    /// 重複起動を確認
    /// </summary>
    /// <returns></returns>
    bool IsDuplicated()
    {
        //同じ名前・IDのプロセスが2つ以上あるか
        if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private void OnDestroy()
    {
        // The connection is closed and the user config saved before the window is reset to 800x450
        // windowed.
        HevConnect hevConnect = HevConnect.GetInstance();
        if (hevConnect != null)
        {
            hevConnect.Destroy();
        }
        MyDatabase.GetInstance().SaveUserConfig();


        Screen.SetResolution(800, 450, FullScreenMode.Windowed);
    }


    /// <summary>
    /// 本体に送信接続する
    /// </summary>
    public void Connect()
    {
        UserConfig config = DataStore.GetInstance().userConfig;
        HevConnect.GetInstance().Connect(config.ipAddress, config.port, config.protocolType);
    }


    /// <summary>
    /// 切断する
    /// </summary>
    public void Disconnect()
    {
        HevConnect.GetInstance().Destroy();
    }


    /// <summary>
    /// 本体にシリアル接続する
    /// </summary>
    public void SerialConnect()
    {
        UserConfig config = DataStore.GetInstance().userConfig;
        HevConnect.GetInstance().ConnectSerial(config.serialPort, config.serialBaudrate);
    }


    /// <summary>
    /// タブの背景色を変更する
    /// </summary>
    public void ColorThemeChange()
    {
        //ライトモードだったらライトモードの背景色
        GameObject.Find("BackGround").GetComponent<Image>().color = isDarkMode ? darkColor : lightColor;
        for (int i = 0; i < tabBgObjects.Length; i++)
        {
            //ライトモードだったらライトモードの背景色
            tabBgObjects[i].GetComponent<Image>().color = isDarkMode ? darkColor : lightColor;
        }

        // The message label takes the opposite color to the background.
        if (isDarkMode)
        {
            UnityEngine.Debug.Log("dark");
            normalMessageLabel.GetComponent<Text>().color = lightColor;
        }
        else
        {
            UnityEngine.Debug.Log("light");
            normalMessageLabel.GetComponent<Text>().color = darkColor;
        }
    }

    /// <summary>
    /// ユーザーコンフィグファイルから「isDarkMode」という名前のデータを取り出して使う
    /// </summary>
    public void CheckDarkMode()
    {
        string sql = $"SELECT * FROM userConfig WHERE name='isDarkMode';";
        var data = MyDatabase.GetInstance().db.ExecuteQuery(sql);
        // If several rows match, the last one wins; with no rows, isDarkMode keeps its current
        // value, which defaults to true. The value goes through int, so any nonzero number means
        // dark mode.
        foreach (DataRow row in data.Rows)
        {
            isDarkMode = System.Convert.ToBoolean(System.Convert.ToInt32(row["value"]));//文字列→int→bool
        }
    }

    /// <summary>
    /// HEV-U41のダークモードを使用するか否かを選択する
    /// </summary>
    /// <param name="isDark"></param>
    public void ChangeDarkMode(bool isDark)
    {
        // The static flag is set first because ColorThemeChange and ChangeLabelColor both read it.
        isDarkMode = isDark;
        ColorThemeChange();
        MainManager.ChangeLabelColor();

        // ダークモードチェックボックス
        netSetBackUpTabManager.SwitchDarkModeIndicator(isDark);
    }

        /// <summary>
        /// Static and shared with ChangeLabelColor; it stays dark until the config is read.
        /// </summary>
        public static bool isDarkMode = true;
        public static Color lightColor;

    /// <summary>
    /// ラベルテキストの色をテーマ色に合わせて変更する
    /// </summary>
    public static void ChangeLabelColor()
    {
        // FindGameObjectsWithTag returns only active objects, so labels enabled later keep their
        // old color until this runs again.
        GameObject[] labels = GameObject.FindGameObjectsWithTag("Label");
        for (int i = 0; i < labels.Length; i++)
        {
            if (isDarkMode)
            {
                labels[i].GetComponent<Text>().color = lightColor;
            }
            else
            {
                labels[i].GetComponent<Text>().color = darkColor;
            }
        }
    }

    /// <summary>
    /// アプリ終了の確認パネルの表示
    /// </summary>
    /// <param name="isActive"></param>
    public void SwitchQuitConfirmPanel(bool isActive)
    {
        quitConfirmPanel.SetActive(isActive);
    }

    /// <summary>
    /// アプリ終了（実行）
    /// </summary>
    public void Quit()
    {
        Application.Quit();
    }


    /// <summary>
    /// コマンドを送信する
    /// </summary>
    public void SendCommand()
    {
        HevConnect.GetInstance().Send(commandInputField.text);
        // The input is cleared after sending.
        commandInputField.text = "";
    }

    /// <summary>
    /// 受け取ったパターンをすべてのファイルで更新する確認パネルの表示切り替え
    /// </summary>
    /// <param name="isActive"></param>
    public void SwitchLoadAllPatternConfirmPanel(bool isActive)
    {
        allPatternLoadConfirmPanel.SetActive(isActive);
    }

    /// <summary>
    /// すべてのパターンのデータを読み込む
    /// </summary>
    public void LoadAllPatterns()
    {
        // Flags the load, discards edits on patterns 1 to LAYOUT_NUM, then asks the device for all
        // pattern data.
        isPatternLoaded = true;
        for (int i = 1; i <= HevData.LAYOUT_NUM; i++)
        {
            DataStore.GetInstance().EditCancel(i);
        }
        HevConnect.GetInstance().RequestAll();
    }

    /// <summary>
    /// log履歴の表示切り替え
    /// </summary>
    /// <param name="isActive"></param>
    public void SwitchLogHistoryPanel(bool isActive)
    {
        logHistoryPanel.SetActive(isActive);
    }
}
