using UnityEngine;
using UnityEngine.Networking;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine.UI;
using Ookii.Dialogs;

/// <summary>
/// Settings for one tree item, telling OptionFrame which input controls to build.
/// </summary>
public class OptionItem
{
    public bool isNumeric;      // 数値設定が可能な場合 true
    public string unit;         // 単位
    public float startv;        // 最小パラメータ
    public float endv;          // 最大パラメータ
    public float intervalv;     // ＋／－操作ごとの加減値

    public bool isString;       // 文字列設定が可能な場合 true
    public string titleText;    // 文字列設定の必要がなければ null

    public bool isAspect;       // 縦横比設定の場合 true
    public string aspectValue;  // 縦横比設定の場合、Dropdown 値（ AspectsConverter 用）

    public Dictionary<string, string> dictSelectable;   // ドロップダウンメニューの「パラメータ: 説明」または null
    public List<string> listNumbers;                    // NumericOption 数字の羅列
}
