/*
 * Writes the fan and temperature alarm texts, each stamped with the local time of the call, so the
 * shown time is always that of the latest call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 情報出力画面の制御
/// </summary>
public class HevLogger : MonoBehaviour
{
    public Text fanAlermText;           // ファン異常の表示テキスト
    public Text temperatureAlermText;   // 温度異常の表示テキスト

    /// <summary>
    /// ファン異常を最後に検知した時刻とともに表示する。異常の間は毎フレーム呼ばれる。
    /// </summary>
    public void IndicateFanAlerm()
    {
        // HH gives a 24-hour clock, so 3 p.m. shows as 15, with zero-padded fields.
        fanAlermText.text = "ファン異常 最終検知: " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
    }

    /// <summary>
    /// 温度異常を最後に検知した時刻とともに表示する。異常の間は毎フレーム呼ばれる。
    /// </summary>
    public void IndicateTemperatureAlerm()
    {
        temperatureAlermText.text = "温度異常 最終検知: " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
    }
}
