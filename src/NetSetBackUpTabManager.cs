/*
 * Drives a communication settings tab. It loads the saved connection settings from DataStore's
 * userConfig into the TCP/UDP and RS-232C controls, writes edits back to that shared config, and
 * toggles which group of inputs is shown. It also runs backup and restore of the device memory
 * through HevConnect. A restore sends the chosen file straight away, while a backup only starts a
 * request; Update then polls its progress each frame and writes the result to the chosen text file
 * when it ends. Start must run before the save methods, since it fills the ports array that
 * SaveSerialConfigs indexes.
 */
using System.IO.Ports;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class NetSetBackUpTabManager : MonoBehaviour
{
    private bool isRs232c;

    /// <summary>
    /// Each mode has a checkmark and a cover; UseRs232c keeps exactly one checkmark on and puts the
    /// cover over the other mode's inputs.
    /// </summary>
    public GameObject tcpIpCheckmarkObj;
    public GameObject rs232cCheckmarkObj;

    public GameObject tcpIpDivCoverObj;
    public GameObject rs232cDivCoverObj;


    // TCP,UDPのサーバIPアドレスの入力用のフィールド
    public InputField ipAddressInputField;
    // TCP,UDPのポート番号の入力用フィールド
    public InputField portInputField;
    // TCP,UDPのプロトコルの入力用フィールド
    public Dropdown protocolDropdown;

    // RS232Cのポート番号の入力用フィールド
    public Dropdown serialPortDropdown;
    // RS232Cのボーレートの入力用フィールド
    public Dropdown serialBaudrateDropdown;

    // 初期化時の最終確認用パネル
    public GameObject factoryResetConfirmPanel;
    // バックアップ時の仮確認用パネル
    public GameObject backupSaveConfirmPanel;
    // 本体保存時の最終確認用パネル
    public GameObject backupLoadConfirmPanel;


    // パソコンがもつシリアルポートの一覧
    string[] ports;


    // PC参照で使うテキストファイルのパス
    string directMemorySavePath;
    // PC参照のテキストファイルの取得処理中フラグ
    bool flagDirectMemoryRequest;

    // シリアルポートが見つからなかったときに表示するオブジェクト
    public GameObject serialPortNotFoundMessage;
    // ダークモードがオンのときに表示する背景
    public GameObject darkModeOnBG;
    // ダークモードがオフのときに表示する背景
    public GameObject darkModeOffBG;


    // Start is called before the first frame update
    void Start()
    {
        // Starts in the saved mode: isSocket false is RS-232C.
        UseRs232c(!DataStore.GetInstance().userConfig.isSocket);

        DataStore dataStore = DataStore.GetInstance();

        //IPAddressとポート番号のデータ取得
        ipAddressInputField.text = dataStore.userConfig.ipAddress;
        // The port is an int in the config, so it is shown as text here and parsed back by
        // OnEndPortEdit.
        portInputField.text = dataStore.userConfig.port.ToString();

        //プロトコル
        if (dataStore.userConfig.protocolType == ProtocolType.Tcp)
        {
            // Index 0 is TCP and 1 is UDP, the same mapping OnSelectProtocol and SaveTcpUdpConfigs
            // read back; any saved type other than Tcp is shown as UDP.
            protocolDropdown.value = 0;
        }
        else
        {
            protocolDropdown.value = 1;
        }

        //使える通信ポート情報を取得
        LoadSerialConfiguration();
    }

    // Update is called once per frame
    void Update()
    {
        // PC参照のダウンロードが終了したら
        if (flagDirectMemoryRequest && HevConnect.GetInstance().RequestDirectMemoryProgress < 0)
        {
            // Cleared before the checks below so the ended request is handled a single time,
            // whether or not a file gets written.
            flagDirectMemoryRequest = false;
            // A read ended by a lost link writes no file: the memory was not all read.
            if (!HevConnect.GetInstance().IsConnect) return;
            // The table is saved first: HevConnect.Update may not have saved the last reply yet.
            MyDatabase.GetInstance().SaveDirectMemory();
            // テキスト保存
            MyDatabase.GetInstance().OutputDirectMemory(directMemorySavePath);
        }
    }


    /// <summary>
    /// Fills the serial port dropdown from the ports present on this PC and selects the saved port
    /// and baud rate. Dropdown index i is meant to stand for ports[i], which SaveSerialConfigs
    /// relies on when it reads the selection back.
    /// </summary>
    private void LoadSerialConfiguration()
    {
        // 使えるシリアルポートを格納する
        ports = SerialPort.GetPortNames();
        foreach (var port in ports)
        {
            // ドロップダウンに選択可能な項目として格納
            serialPortDropdown.options.Add(new Dropdown.OptionData() { text = port });
        }
        // 未選択時は一つ目のポートを選択させる
        if (serialPortDropdown.options.Count >= 1)
        {
            // RefreshShownValue is needed because the options were added after the caption was
            // drawn, and value may already be 0, in which case assigning it redraws nothing.
            serialPortDropdown.value = 0;
            serialPortDropdown.RefreshShownValue();
            serialPortDropdown.interactable = true;
            serialPortNotFoundMessage.SetActive(false);
        }
        // 見つからなかったらドロップダウンを使用不可にする
        else
        {
            // With no ports the dropdown is locked and a message is shown; SaveSerialConfigs then
            // leaves the saved port unchanged.
            serialPortDropdown.interactable = false;
            serialPortNotFoundMessage.SetActive(true);
        }


        DataStore dataStore = DataStore.GetInstance();

        // ポートネームからもってるポート情報を取得
        for (int i = 0; i < ports.Length; i++)
        {
            // If the saved port is no longer present, no index matches and the first port stays
            // selected; e.g. saved COM3 with ports COM1 and COM4 selects COM1.
            if (ports[i] == dataStore.userConfig.serialPort)
            {
                serialPortDropdown.value = i;
            }
        }

        // ボーレートのもっている情報を選択状態にする
        switch (dataStore.userConfig.serialBaudrate)
        {
            // Rates 9600, 19200 and 38400 map to indexes 0, 1 and 2; any other saved rate, such as
            // 115200, falls to index 0 and shows 9600, which SaveSerialConfigs would then write
            // back.
            case 9600:
                serialBaudrateDropdown.value = 0;
                break;
            case 19200:
                serialBaudrateDropdown.value = 1;
                break;
            case 38400:
                serialBaudrateDropdown.value = 2;
                break;
            default:
                serialBaudrateDropdown.value = 0;
                break;
        }
    }


    // RSを使用するかの切り替え
    public void UseRs232c(bool isUseRs232c)        //<---onclick
    {
        isRs232c = isUseRs232c;

        // The choice is written to userConfig.isSocket at once, so it takes effect without a
        // separate save step; when Start calls this with the saved mode, the write changes
        // nothing.
        if (isUseRs232c)
        {
            DataStore.GetInstance().userConfig.isSocket = false;

            // UIを選択状態にす
            tcpIpCheckmarkObj.SetActive(false);
            // The TCP/IP inputs are covered while RS-232C is chosen, and the RS-232C inputs in the
            // other branch.
            tcpIpDivCoverObj.SetActive(true);

            rs232cCheckmarkObj.SetActive(true);
            rs232cDivCoverObj.SetActive(false);
        }
        else
        {
            DataStore.GetInstance().userConfig.isSocket = true;

            // TCPチェックマークの表示
            tcpIpCheckmarkObj.SetActive(true);
            // TCPの内容表示
            tcpIpDivCoverObj.SetActive(false);

            // RSチェックマークの非表示
            rs232cCheckmarkObj.SetActive(false);
            // RSの内容非表示
            rs232cDivCoverObj.SetActive(true);
        }
    }


    // ファイルダイアログの表示
    public void OpenFileDialog()
    {
        // ファイルダイアログで使えるファイルの種類
        SFB.ExtensionFilter[] extensionFilters = new SFB.ExtensionFilter[]
        {
            new SFB.ExtensionFilter("Text Files", new string[] { "txt" }),
            new SFB.ExtensionFilter("All Files", new string[] { "*" }),
        };
        // ファイルダイアログ表示
        string[] paths = SFB.StandaloneFileBrowser.OpenFilePanel("Open File", "", extensionFilters, false);

        // ファイルが選択されたら
        if (paths.Length > 0 && paths[0].Length > 0)
        {
            // ファイルから、hevにダウンロード
            Debug.Log(paths[0]);
            // The file goes to HevConnect.SendDirectMemory at once with no further check; a
            // cancelled dialog gives an empty array or an empty path and sends nothing.
            string path = paths[0];
            HevConnect.GetInstance().SendDirectMemory(path);
        }
    }

    // ファイルダイアログの表示
    public void SaveFileDialog()
    {
        // ファイルダイアログで使えるファイルの種類
        SFB.ExtensionFilter[] extensionFilters = new SFB.ExtensionFilter[]
        {
            new SFB.ExtensionFilter("Text", new string[] { "txt" }),
        };
        // ファイルダイアログ表示
        string path = SFB.StandaloneFileBrowser.SaveFilePanel("Save File", "", "backup", extensionFilters);

        // 保存先が選択されたら
        if (path.Length > 0)
        {
            Debug.Log(path);
            // The path is stored before the request starts because Update writes the file to it
            // once HevConnect reports the request has ended.
            directMemorySavePath = path;
            // 設定取得処理のスタート
            flagDirectMemoryRequest = true;
            // HEVから設定を取得
            HevConnect.GetInstance().RequestDirectMemory();
        }
    }



    // インプットフィールドの編集終了時のIPアドレス用
    public void OnEndIPAddressEdit()
    {
        DataStore dataStore = DataStore.GetInstance();
        // Stored as typed; no format check is done here.
        dataStore.userConfig.ipAddress = ipAddressInputField.text;
    }
    // インプットフィールドの編集終了時のsocketポート用
    public void OnEndPortEdit()
    {
        DataStore dataStore = DataStore.GetInstance();
        // Empty, non-numeric or out-of-range text leaves the saved port as it was.
        int port;
        if (int.TryParse(portInputField.text, out port))
        {
            dataStore.userConfig.port = port;
        }
    }

    // TCPかUDPの選択
    public void OnSelectProtocol()
    {
        DataStore dataStore = DataStore.GetInstance();

        // Values other than 0 and 1 leave the saved protocol unchanged.
        if (protocolDropdown.value == 0)
        {
            dataStore.userConfig.protocolType = ProtocolType.Tcp;
        }
        else if (protocolDropdown.value == 1)
        {
            dataStore.userConfig.protocolType = ProtocolType.Udp;
        }
    }


    // 画面遷移時にTCPかUDPの設定群を保存する
    public void SaveTcpUdpConfigs()
    {
        DataStore dataStore = DataStore.GetInstance();

        // Reads the controls directly instead of relying on the end-edit handlers having fired, so
        // text still being edited is saved too; the port goes through OnEndPortEdit to keep its
        // parse rule.
        dataStore.userConfig.ipAddress = ipAddressInputField.text;
        OnEndPortEdit();

        if (protocolDropdown.value == 0)
        {
            dataStore.userConfig.protocolType = ProtocolType.Tcp;
        }
        else if (protocolDropdown.value == 1)
        {
            dataStore.userConfig.protocolType = ProtocolType.Udp;
        }
    }


    // 画面遷移時にRS232Cの設定群を保存
    public void SaveSerialConfigs()
    {
        DataStore dataStore = DataStore.GetInstance();

        // Skipped when no ports exist, since indexing the empty ports array would be out of range.
        if (serialPortDropdown.options.Count >= 1)
        {
            dataStore.userConfig.serialPort = ports[serialPortDropdown.value];
        }

        // Inverse of the mapping in LoadSerialConfiguration; an index past 2 keeps the saved rate.
        switch (serialBaudrateDropdown.value)
        {
            case 0:
                dataStore.userConfig.serialBaudrate = 9600;
                break;
            case 1:
                dataStore.userConfig.serialBaudrate = 19200;
                break;
            case 2:
                dataStore.userConfig.serialBaudrate = 38400;
                break;
            default:
                break;
        }

    }

    // 初期化ダイアログの表示切替
    public void SwitchFactoryResetConfirm(bool isActive)
    {
        factoryResetConfirmPanel.SetActive(isActive);
    }

    // 初期化コマンドを支度
    public void CallFactoryReset()          //<---onclick
    {
        // Sends a fixed command string through HevConnect; nothing here waits for or checks a
        // reply.
        HevConnect.GetInstance().Send("#o0Ha+0001");
    }

    // バックアップ保存の仮認証ダイアログ表示の切替
    public void SwitchBackupSaveConfirm(bool isActive)
    {
        backupSaveConfirmPanel.SetActive(isActive);
    }
    // バックアップ保存
    public void CallBackupSave()            //<---onclick
    {
        // Only opens the save dialog; the backup itself finishes later in Update.
        SaveFileDialog();
    }

    // 本体ロードの最終認証ダイアログ表示の切替
    public void SwitchBackupLoadConfirm(bool isActive)
    {
        backupLoadConfirmPanel.SetActive(isActive);
    }

    // 本体ロード
    public void CallBackupLoad()            //<---onclick
    {
        // Opens the file dialog; a chosen file is sent to the device straight away.
        OpenFileDialog();
    }

    // ダークモードの表示切替
    public void SwitchDarkModeIndicator(bool isDark)       // <---onclick
    {
        // Exactly one of the two backgrounds is left active.
        if (isDark)
        {
            darkModeOnBG.SetActive(true);
            darkModeOffBG.SetActive(false);
        }
        else
        {
            darkModeOnBG.SetActive(false);
            darkModeOffBG.SetActive(true);
        }
    }



    public void IPValidation()
    {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(ipAddressInputField.text);

        foreach (var item in bytes)
        {

        }
    }

    public void SocketPortValidation()
    {

    }

}
