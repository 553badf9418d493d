/*
 * Reads and writes a local SQLite file for a Unity app through one lazily created MyDatabase
 * instance. It builds category trees and per-ID input options from the data1, data2 and data3
 * tables. It converts values between a raw terminal range and a displayed field range. It also
 * persists defaults, direct-input memory, user settings and a send/receive log capped at LOG_MAX
 * rows. Most queries are assembled by string concatenation, and each text value goes through
 * Escape before it is placed between quotes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Linq;

public class MyDatabase {
    public SqliteDatabase db;

    // ログの最大記録数
    int LOG_MAX = 2000;

    // シングルトン
    static MyDatabase instance;

    // コンストラクタ
    MyDatabase() {
        db = new SqliteDatabase (Application.streamingAssetsPath + "/database/tree.db");
    }

    // SQLの文字列リテラル用にシングルクォートをエスケープ
    static string Escape (string value) {
        return value == null ? value : value.Replace ("'", "''");
    }

    // カテゴリからTreeItemを作成
    public TreeItem CreateTreeItem (string category) {
        var sqlResult = db.ExecuteQuery ("SELECT * FROM data1 WHERE Category = '" + Escape (category) + "' ORDER BY ID");
        var root = new TreeItem (null, null, null);
        foreach (var row in sqlResult.Rows) {
            if ((string)row ["Parent"] == "root") {
                _CreateTreeItem (root, sqlResult.Rows, row, "root");
            }
        }
        return root;
    }
    /// <summary>
    /// Adds currentRow under targetTreeItem and then scans every row for children whose Parent
    /// equals this row's ID. Each node costs one full pass over rows.
    /// </summary>
    void _CreateTreeItem (TreeItem targetTreeItem, List<DataRow> rows, DataRow currentRow, string parentID) {
        var id = (string)currentRow ["ID"];
        TreeItem item = new TreeItem (id, (string)currentRow ["Title"], (string)currentRow ["Type"]);
        targetTreeItem.Add (item);
        foreach (var row in rows) {
            if ((string)row ["Parent"] == id) {
                _CreateTreeItem (item, rows, row, id);
            }
        }
    }

    // 指定したIDに関する詳細項目のオプションを作成
    public OptionItem CreateOptionItem (string id) {
        // Picks the input kind by ID: i1Fc is a free string, i1Fa is a fixed 0–10 slider, and
        // p0Az/i1Cd are aspect values. Any other ID is looked up in data3 for a numeric range and
        // in data2 for choices.
        var param = new OptionItem ();
        if (HevData.CompareSameID ("i1Fc", id)) {
            param.isString = true;
            DataTable tabledata = db.ExecuteQuery ("SELECT * FROM defaultValue WHERE id='" + Escape (id) + "'");
            // The string field's caption is the value stored for the same ID in defaultValue; it
            // expects at least one row to exist.
            param.titleText = (string)tabledata [0] ["value"];
        } else if (HevData.CompareSameID ("i1Fa", id)) {
            param.isNumeric = true;
            param.unit = "";
            param.startv = 0;
            param.endv = 10;
            param.intervalv = 0.1f;
        } else if (HevData.CompareSameID ("p0Az", id) || HevData.CompareSameID ("i1Cd", id)) {
            param.isAspect = true;
            param.unit = "%";
            param.startv = 20;
            param.endv = 99.5f;
            param.intervalv = 0.5f;
            param.listNumbers = new List<string> ();
            param.listNumbers.Add ("20.0");
            param.listNumbers.Add ("20.0");
        } else {
            var table = db.ExecuteQuery ("SELECT * FROM data3 WHERE id='" + Escape (id) + "'");
            if (table.Rows.Count > 0) {
                // 数値入力の場合
                var row = table.Rows [0];
                // Only rows whose type is the literal 数値 become numeric inputs. The bounds are
                // stored as text and parsed here.
                if ((string)row ["type"] == "数値") {
                    param.isNumeric = true;
                    param.unit = (string)row ["unit"];
                    param.startv = float.Parse ((string)row ["startv"]);
                    param.endv = float.Parse ((string)row ["endv"]);
                    param.intervalv = float.Parse ((string)row ["intervalv"]);
                    // Swaps reversed bounds so startv <= endv always holds, e.g. 10..0 becomes
                    // 0..10.
                    if (param.startv > param.endv) {
                        var temp = param.startv;
                        param.startv = param.endv;
                        param.endv = temp;
                    }
                }
            }
            // 選択肢を作成
            table = db.ExecuteQuery ("SELECT * FROM data2 WHERE id='" + Escape (id) + "' ORDER BY CAST( sel AS INTEGER )");
            foreach (var row in table.Rows) {
                // A row with a value is a labelled choice keyed by its array code. A row without a
                // value contributes only its startv to listNumbers.
                if (row ["value"] != null) {
                    if (param.dictSelectable == null) {
                        param.dictSelectable = new Dictionary<string, string> ();
                    }
                    // Dictionary.Add throws if two data2 rows for this ID share the same array
                    // code.
                    param.dictSelectable.Add ((string)row ["array"], (string)row ["value"]);

                } else {
                    if (param.listNumbers == null) {
                        param.listNumbers = new List<string> ();
                    }
                    param.listNumbers.Add ((string)row ["startv"]);
                }
            }
        }
        return param;
    }

    // defaultValueテーブルを更新
    public void CurrentDataForDefault () {
        // Writes every current key/value pair as one multi-row REPLACE, so existing IDs are
        // overwritten and new ones inserted.
        var data = DataStore.GetInstance ().Data;
        string query = "REPLACE INTO defaultValue( id , value ) VALUES ";
        foreach (var keyValue in data) {
            query += "( '" + Escape (keyValue.Key) + "' , '" + Escape (keyValue.Value) + "' ),";
        }
        // Drops the trailing comma left after the last tuple.
        db.ExecuteQuery (query.Substring (0, query.Length - 1));
    }
    // defaultValueから現在データにロード
    public void LoadDataDefault () {
        var dataStore = DataStore.GetInstance ();
        var current = dataStore.Data;
        var currentP = dataStore.data.patternDataStack;
        var data = db.ExecuteQuery ("SELECT * FROM defaultValue");
        foreach (var row in data.Rows) {
            current [(string)row ["id"]] = (string)row ["value"];
        }
        // Each pattern-stack entry takes the value now held for the same key in the current data.
        // The keys are copied first so the loop reads a fixed list while it assigns into the same
        // collection.
        foreach (var key in currentP.Keys.ToArray ()) {
            currentP [key] = current [key];
        }
        // 現在の値をデフォルトとして保存
        dataStore.defaultData = new Dictionary<string, string> (current);
    }

    // 直接入力メモリのデータベースを更新
    public void SaveDirectMemory () {
        var data = DataStore.GetInstance ().directMemory.data;
        string query = "REPLACE INTO directMemory( id , value ) VALUES ";
        foreach (var keyValue in data) {
            query += "( '" + Escape (keyValue.Key) + "' , '" + Escape (keyValue.Value) + "' ),";
        }
        // Same trailing-comma trim as CurrentDataForDefault. An empty memory has nothing to save.
        if (data.Count > 0) {
            db.ExecuteQuery (query.Substring (0, query.Length - 1));
        }
    }
    // 直接入力メモリのデータベースを取得
    public Dictionary<string, string> GetDirectMemory () {
        // Returns id → value. Duplicate ids in the table would make ToDictionary throw.
        var data = db.ExecuteQuery ("SELECT id , value FROM directMemory");
        return data.Rows.ToDictionary (
            row => (string)row ["id"],
            row => (string)row ["value"]
        );
    }

    // ポーズと入力欄のIDリストを取得
    public List<string> GetDataIDs (string category) {
        // Rows with a NULL Type are treated as pure grouping nodes and skipped, so only pose and
        // input-field IDs are returned.
        var data = db.ExecuteQuery ("SELECT * FROM data1 WHERE Category='" + Escape (category) + "' AND Type IS NOT NULL");
        return data.Rows.Select (row => (string)row ["ID"]).ToList ();
    }

    // UserConfig取得
    public Dictionary<string, string> GetUserConfig () {
        var data = db.ExecuteQuery ("SELECT name , value FROM userConfig");
        return data.Rows.ToDictionary (
            row => (string)row ["name"],
            row => (string)row ["value"]
        );
    }
    // UserConfig保存
    public void SaveUserConfig () {
        // Builds one ('name','value') tuple. Only the last call passes isLast = true, so the
        // VALUES list ends without a comma.
        string Rep (string name, string value, bool isLast) {
            return "('" + Escape (name) + "','" + Escape (value) + "')" + (isLast ? "" : ",");
        }
        var userConfig = DataStore.GetInstance ().userConfig;
        db.ExecuteNonQuery (
            "REPLACE INTO userConfig( name , value ) VALUES" +
            Rep ("ipAddress", userConfig.ipAddress, false) +
            Rep ("port", userConfig.port.ToString (), false) +
            Rep ("protocolType",
                userConfig.protocolType == ProtocolType.Tcp ? "tcp" : "udp", false) +
            Rep ("serialPort", userConfig.serialPort, false) +
            Rep ("serialBaudrate", userConfig.serialBaudrate.ToString (), false) +
            Rep ("isSocket", userConfig.isSocket ? "1" : "0", false) +
            Rep ("backupDataPath", userConfig.backupDataPath, true)
        );
        // isDarkMode is written in a separate statement whose value is passed as a second argument
        // instead of being concatenated into the SQL.
        db.ExecuteNonQuery ("REPLACE INTO userConfig( name , value ) VALUES('isDarkMode', ?)", MainManager.isDarkMode ? "1" : "0");
    }

    // 端末値とフィールド値を相互変換
    public string ScaledValue (string id, string value) {
        // Aspect IDs skip the table lookup and use their own conversion, which both directions
        // share.
        if (HevData.CompareSameID (id, "i1Cd") || HevData.CompareSameID (id, "p0Az")) {
            return HevData.AspectConvert (value);
        }
        // どちらのテーブルでも問い合わせ可能なIDに変換
        var rewriteID = id [0] == 'i' ? HevData.RewriteInputID (id, 0) : HevData.RewritePatternID (id, 0, 0);
        // data3で調査
        var table = db.ExecuteQuery (
            "SELECT * FROM data3 WHERE id='" + Escape (rewriteID) + "' AND startv IS NOT NULL"
        );
        // data3 is preferred; data2 is consulted only when data3 has no row with a startv for this
        // ID.
        if (table.Rows.Count <= 0) {
            // data2で調査
            table = db.ExecuteQuery (
                "SELECT * FROM data2 WHERE id='" + Escape (rewriteID) + "' AND startv IS NOT NULL"
            );
        }

        if (table.Rows.Count > 0) {
            // value must parse as a float, otherwise float.Parse throws.
            var incomingValue = float.Parse (value);
            var row = table.Rows [0];
            float F (string col) {
                return float.Parse ((string)row [col]);
            }
            var start = F ("start");
            var end = F ("end");
            var startv = F ("startv");
            var endv = F ("endv");
            // start/end is the raw range and startv/endv the displayed range. Both are normalised
            // to ascending order before mapping.
            if (start > end) {
                var temp = start;
                start = end;
                end = temp;
            }
            if (startv > endv) {
                var temp = startv;
                startv = endv;
                endv = temp;
            }
            var startEnd = end - start;
            var startEndV = endv - startv;
            // Linear map rounded to two decimals. For example, start 0, end 255, startv 0, endv 10
            // and input 51 give scaled 0.2 and a result of 2.
            var scaled = (incomingValue - start) / startEnd;
            return (Mathf.Round ((startv + scaled * startEndV) * 100) / 100).ToString ();
        }
        // IDs with no ranged row come back unchanged.
        return value;

    }
    public string UnscaledValue (string id, string value) {
        if (HevData.CompareSameID (id, "i1Cd") || HevData.CompareSameID (id, "p0Az")) {
            return HevData.AspectConvert (value);
        }
        // どちらのテーブルでも問い合わせ可能なIDに変換
        var rewriteID = id [0] == 'i' ? HevData.RewriteInputID (id, 0) : HevData.RewritePatternID (id, 0, 0);
        // data3で調査
        var table = db.ExecuteQuery (
            "SELECT * FROM data3 WHERE id='" + Escape (rewriteID) + "' AND startv IS NOT NULL"
        );
        if (table.Rows.Count <= 0) {
            // data2で調査
            table = db.ExecuteQuery (
                "SELECT * FROM data2 WHERE id='" + Escape (rewriteID) + "' AND startv IS NOT NULL"
            );
        }

        if (table.Rows.Count > 0) {
            var unscaled = float.Parse (value);
            var row = table.Rows [0];
            float F (string col) {
                return float.Parse ((string)row [col]);
            }
            var start = F ("start");
            var end = F ("end");
            var startv = F ("startv");
            var endv = F ("endv");
            if (start > end) {
                var temp = start;
                start = end;
                end = temp;
            }
            if (startv > endv) {
                var temp = startv;
                startv = endv;
                endv = temp;
            }
            var startEnd = end - start;
            var startEndV = endv - startv;
            // Inverse of ScaledValue: with the same ranges, 2 maps to 0.2 and then to 51. The
            // result is rounded to an integer and formatted by IntBodyFormated.
            var scaled = (unscaled - startv) / startEndV;
            return HevData.IntBodyFormated (Mathf.RoundToInt (start + scaled * startEnd), false);
        }
        return value;
    }

    // 表示値を取得
    public string GetShowValue (string id, string value) {
        if (HevData.CompareSameID (id, "i1Cd") || HevData.CompareSameID (id, "p0Az")) {
            return HevData.AspectConvert (value);
        }
        // The i1Fc string field is shown verbatim.
        if (HevData.CompareSameID (id, "i1Fc")) {
            return value;
        }
        // どちらのテーブルでも問い合わせ可能なIDに変換
        var rewriteID = id [0] == 'i' ? HevData.RewriteInputID (id, 0) : HevData.RewritePatternID (id, 0, 0);
        // data3で調査
        var table = db.ExecuteQuery (
            "SELECT * FROM data3 WHERE id='" + Escape (rewriteID) + "' AND startv IS NOT NULL"
        );
        if (table.Rows.Count <= 0) {
            // data2で調査
            table = db.ExecuteQuery (
                "SELECT * FROM data2 WHERE id='" + Escape (rewriteID) + "' AND startv IS NOT NULL"
            );
        }
        if (table.Rows.Count > 0) {
            // ScaledValue repeats the table lookup with the already rewritten ID, and the row's
            // unit text is appended, e.g. "2" + "%".
            return ScaledValue (rewriteID, value) + table [0] ["unit"];
        }
        // data2でarrayに値があるかどうか
        table = db.ExecuteQuery (
            "SELECT * FROM data2 WHERE id='" + Escape (rewriteID) + "' AND array='" + HevData.IntBodyFormated (int.Parse (value), true) + "'"
        );
        if (table.Rows.Count > 0) {
            return (string)table [0] ["value"];
        }
        return value;
    }

    // log送信
    public void LogSend (string message) {
        // Type 0 marks sent messages. The DELETE keeps the newest LOG_MAX rows by timestamp and
        // removes up to 10000 older ones per call.
        db.ExecuteNonQuery ("INSERT INTO log VALUES ( 0 , " + Timestamp () + " , '" + Escape (message) + "' );");
        db.ExecuteNonQuery (
            "DELETE FROM log WHERE rowid IN ( SELECT rowid FROM log ORDER BY timestamp DESC LIMIT 10000 OFFSET " + LOG_MAX + " )"
        );
    }
    // log受信
    public void LogReceive (string message) {
        // Same as LogSend but with type 1 for received messages.
        db.ExecuteNonQuery ("INSERT INTO log VALUES ( 1 , " + Timestamp () + " , '" + Escape (message) + "' );");
        db.ExecuteNonQuery (
            "DELETE FROM log WHERE rowid IN ( SELECT rowid FROM log ORDER BY timestamp DESC LIMIT 10000 OFFSET " + LOG_MAX + " )"
        );
    }
    // 現在のタイムスタンプを取得
    int Timestamp () {
        // Subtracts the epoch from local time, so the stored seconds follow the local clock, not
        // UTC.
        return (int)System.DateTime.Now.Subtract (new System.DateTime (1970, 1, 1)).TotalSeconds;
    }
    // log送信取得
    public List<string> GetLogSend (int limit) {
        var data = db.ExecuteQuery ("SELECT message FROM log WHERE type = 0 ORDER BY timestamp DESC LIMIT " + limit);
        return data.Rows.Select (row => (string)row ["message"]).ToList ();
    }
    // log受信取得
    public List<string> GetLogReceive (int limit) {
        var data = db.ExecuteQuery ("SELECT message FROM log WHERE type = 1 ORDER BY timestamp DESC LIMIT " + limit);
        return data.Rows.Select (row => (string)row ["message"]).ToList ();
    }
    // log取得
    public List<string> GetLogFormatted (int limit) {
        // datetime(..., 'unixepoch') formats without a timezone shift, so the text shows the local
        // wall time recorded by Timestamp. Each line reads date, then TX or RX, then the message,
        // newest first.
        var data = db.ExecuteQuery ("SELECT ( strftime( \"%Y.%m.%d %H:%M:%S\" , datetime( timestamp , \"unixepoch\" ) ) || \" \" || ( CASE WHEN type = 0 THEN \"TX\" ELSE \"RX\" END ) || \" \" || message ) AS text FROM log ORDER BY timestamp DESC LIMIT " + limit);
        return data.Rows.Select (row => (string)row ["text"]).ToList ();
    }
    // logを削除
    public void LogDelete () {
        db.ExecuteNonQuery ("DELETE FROM log");
    }

    public void OutputDirectMemory (string path) {
        // Appends to an existing file and writes only the stored values, one per line.
        using (var sw = new StreamWriter (path, append : true, Encoding.UTF8)) {
            foreach (var message in GetDirectMemory ().Values) {
                sw.WriteLine (message);
            }
        }
    }

    public void OutputLog (string path) {
        // Overwrites the file with a CSV header and one type,timestamp,message line per log row,
        // oldest first.
        using (var sw = new StreamWriter (path, false, Encoding.UTF8)) {
            DataTable table = db.ExecuteQuery ("SELECT * FROM log ORDER BY timestamp");
            sw.WriteLine ("送信【0】 受信【1】,タイムスタンプ,コマンド");
            foreach (var row in table.Rows) {
                sw.WriteLine (row ["type"].ToString () + "," + row ["timestamp"].ToString () + "," + (string) row ["message"]);
            }
        }
    }

    // シングルトンインスタンス取得
    public static MyDatabase GetInstance () {
        // Created on first use; later calls return the same instance and database connection.
        if (instance == null) {
            instance = new MyDatabase ();

        }
        return instance;
    }
}
