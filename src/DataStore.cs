/*
 * Holds the program's shared data in one lazily created instance, so every caller of GetInstance
 * works on the same dictionaries. On first use the constructor asks the database for pattern,
 * input and output IDs, expands them into per-layout and per-input keys, and builds the HevData
 * value table from them. It also reads the user settings. The edit methods compare, commit or roll
 * back the current values against the snapshot held in patternDataStack, choosing keys by the
 * pattern number in each key's second character.
 */
using System.Collections.Generic;
using System.Linq;

public class DataStore
{
    public HevData data;
    public Dictionary<string, string> defaultData;
    public DirectMemory directMemory;
    public UserConfig userConfig;
    public AlarmData alarmData;
    public StartInformation startInformation;

    private static DataStore instance;

    private DataStore()
    {
        MyDatabase db = MyDatabase.GetInstance();
        // Final key count is LAYOUT_NUM × INPUT_NUM × pattern IDs, plus INPUT_NUM × input IDs,
        // plus the output IDs.
        List<string> ids = new List<string>();
        List<string> tmpIds;
        // パターンID
        tmpIds = db.GetDataIDs("pattern");
        for (int i = 0; i < HevData.LAYOUT_NUM; i++)
        {
            for (int j = 0; j < HevData.INPUT_NUM; j++)
            {
                foreach (string id in tmpIds)
                {
                    // Layout numbers passed here start at 1 while input indexes start at 0.
                    ids.Add(HevData.RewritePatternID(id, i + 1, j));
                }
            }
        }
        // 入力ID
        tmpIds = db.GetDataIDs("input");
        for (int i = 0; i < HevData.INPUT_NUM; i++)
        {
            foreach (string id in tmpIds)
            {
                ids.Add(HevData.RewriteInputID(id, i));
            }
        }
        // 出力ID
        ids.AddRange(db.GetDataIDs("output"));

        data = new HevData(ids);

        // ユーザー設定の取得
        Dictionary<string, string> uc = db.GetUserConfig();
        // Any isSocket value other than "0" turns sockets on, and any protocolType other than
        // "tcp" falls back to UDP; int.Parse throws if port or serialBaudrate is not an integer.
        userConfig = new UserConfig(uc["isSocket"] == "0" ? false : true,
            uc["ipAddress"],
            int.Parse(uc["port"]),
            uc["protocolType"] == "tcp" ? System.Net.Sockets.ProtocolType.Tcp : System.Net.Sockets.ProtocolType.Udp,
            uc["serialPort"],
            int.Parse(uc["serialBaudrate"]),
            uc["backupDataPath"]
        );

        directMemory = new DirectMemory();
        alarmData = new AlarmData();
        startInformation = new StartInformation();
    }

    /// <summary>
    /// 登録していないデータがあるか確認
    /// </summary>
    /// <param name="patternID">指定したパターンIDの登録でか確認する場合に指定する</param>
    /// <returns>true:データ有り, false:データ無し</returns>
    public bool IsEditing(int patternID = -1)
    {
        Dictionary<string, string> stack = this.data.patternDataStack;

        // IDを絞る
        if (patternID >= 0)
        {
            // The pattern number is read from the key's second character, so that character must
            // be a digit and only patterns 0 to 9 can match.
            return stack.Where(d => int.Parse(d.Key[1].ToString()) == patternID && this.Data[d.Key] != d.Value).Any();
        }
        return stack.Where(d => this.Data[d.Key] != d.Value).Any();
    }

    /// <summary>
    /// 編集データをセーブする
    /// </summary>
    /// <param name="patternID">保存するパターンID</param>
    public void EditSaved(int patternID)
    {
        Dictionary<string, string> stack = this.data.patternDataStack;

        // ToArray takes the keys first so the dictionary is not changed while it is still being
        // enumerated.
        foreach (string key in stack.Where(d => int.Parse(d.Key[1].ToString()) == patternID).Select(d => d.Key).ToArray())
        {
            // After this copy the snapshot equals the current value, so IsEditing returns false
            // for this pattern.
            stack[key] = this.Data[key];
        }
    }

    /// <summary>
    /// 編集データを元の値にもどす
    /// </summary>
    /// <param name="patternID">戻すパターンID</param>
    public void EditCancel(int patternID)
    {
        Dictionary<string, string> stack = this.data.patternDataStack;

        foreach (string key in stack.Where(d => int.Parse(d.Key[1].ToString()) == patternID).Select(d => d.Key).ToArray())
        {
            // Writes the snapshot back into the live values, undoing edits made since the last
            // EditSaved.
            this.data.data[key] = stack[key];
        }
    }

    public Dictionary<string, string> Data
    {
        get { return data.data; }
    }

    public string ShowValue(string id)
    {
        // Converts the stored raw value for id into its display form through the database.
        return MyDatabase.GetInstance().GetShowValue(id, this.Data[id]);
    }

    public static DataStore GetInstance()
    {
        if(instance == null)
        {
            instance = new DataStore();
        }
        return instance;
    }
}
