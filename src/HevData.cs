/*
 * Keeps a null-initialised table keyed by four-character IDs, plus static helpers for those IDs:
 * 'i' IDs hold a one-based input digit at index 1, and 'p' IDs hold a pattern digit at index 1 and
 * an input letter from 'A' at index 2. Other helpers format signed values, map codes to colours,
 * and convert aspect codes to labels, to a size fitted in a 1 by 0.5625 box, and back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HevData {
    public const int LAYOUT_NUM = 8;
    public const int INPUT_NUM = 4;

    // 全てのIDを初期化で取得
    public Dictionary<string, string> data = new Dictionary<string, string>();
    public Dictionary<string, string> patternDataStack = new Dictionary<string, string>();

    /// <summary>
    /// Every ID gets a null value in data, and 'p' IDs also go into patternDataStack; a duplicate
    /// ID makes Dictionary.Add throw, and an empty string fails on id[0].
    /// </summary>
    public HevData(List<string> originalIDs) {
        foreach (string id in originalIDs) {
            if (id[0] == 'p')
                this.patternDataStack.Add(id, null);
            this.data.Add(id, null);
        }
    }

    public string Get(string id) {
        return this.data[id];
    }

    public static int GetPatternByID(string id) {
        return int.Parse(id[1].ToString());
    }

    /// <summary>
    /// Both branches give a zero-based input: "i3.." gives 3 - 1 = 2, and "p1C." gives 'C' - 'A' =
    /// 2.
    /// </summary>
    public static int GetInputByID(string id) {
        return id[0] == 'i'
            ? int.Parse(id[1].ToString()) - 1
            : Convert.ToInt32(id[2]) - Convert.ToInt32('A');
    }

    /// <summary>
    /// Inverse of GetInputByID for 'p' IDs: pattern 2 and input 2 turn "p1Ax" into "p2Cx", and
    /// other IDs come back unchanged.
    /// </summary>
    public static string RewritePatternID(string id, int pattern, int input) {
        return id[0] == 'p'
            ? id[0].ToString() + pattern + Convert.ToChar('A' + input) + id[3].ToString()
            : id;
    }

    public static string RewriteInputID(string id, int input) {
        return id[0] == 'i'
            ? id[0].ToString() + (input + 1) + id[2].ToString() + id[3].ToString()
            : id;
    }

    /// <summary>
    /// Input IDs match whatever their input digit, and pattern IDs match on the last character
    /// alone, so "p1Ax" equals "p2Cx"; any other ID needs an exact match.
    /// </summary>
    public static bool CompareSameID(string id1, string id2) {
        if (id1[0] == 'i')
            return (id1[0] == id2[0] && id1[2] == id2[2] && id1[3] == id2[3]);
        else if (id1[0] == 'p')
            return id1[0] == id2[0] && id1[3] == id2[3];
        else
            return id1 == id2;
    }

    /// <summary>
    /// Gives a sign and four zero-padded digits, so -25 becomes "-0025"; zero is "+0000", or
    /// "00000" when isDB is set.
    /// </summary>
    public static string IntBodyFormated(int num, bool isDB = false) {
        if (num == 0) {
            return isDB ? "00000" : "+0000";
        } else {
            return (num >= 0 ? '+' : '-') + string.Format("{0:D4}", Math.Abs(num));
        }
    }

    /// <summary>
    /// Keeps the first two characters, lowercases the third and uppercases the fourth, so "p2Cx"
    /// becomes "p2cX"; ToRequestSet flips that casing.
    /// </summary>
    public static string ToRequestGet(string id) {
        string lower = id.ToLower();
        string upper = id.ToUpper();

        return id[0].ToString() +
            id[1].ToString() +
            lower[2].ToString() +
            upper[3].ToString();
    }

    public static string ToRequestSet(string id) {
        string lower = id.ToLower();
        string upper = id.ToUpper();

        return id[0].ToString() +
            id[1].ToString() +
            upper[2].ToString() +
            lower[3].ToString();
    }

    /// <summary>
    /// Codes 1 to 12 give full and half-intensity hues, 13 to 23 step grey from white to black by
    /// 0.1, and any other code returns defaultColor.
    /// </summary>
    public static Color ToColor(int num, Color defaultColor) {
        switch (num) {
            case 1: return new Color(1.0f, 1.0f, 0.0f);
            case 2: return new Color(0.0f, 1.0f, 1.0f);
            case 3: return new Color(0.0f, 1.0f, 0.0f);
            case 4: return new Color(1.0f, 0.0f, 1.0f);
            case 5: return new Color(1.0f, 0.0f, 0.0f);
            case 6: return new Color(0.0f, 0.0f, 1.0f);
            case 7: return new Color(0.5f, 0.5f, 0.0f);
            case 8: return new Color(0.0f, 0.5f, 0.5f);
            case 9: return new Color(0.0f, 0.5f, 0.0f);
            case 10: return new Color(0.5f, 0.0f, 0.5f);
            case 11: return new Color(0.5f, 0.0f, 0.0f);
            case 12: return new Color(0.0f, 0.0f, 0.5f);
            case 13: return new Color(1.0f, 1.0f, 1.0f);
            case 14: return new Color(0.9f, 0.9f, 0.9f);
            case 15: return new Color(0.8f, 0.8f, 0.8f);
            case 16: return new Color(0.7f, 0.7f, 0.7f);
            case 17: return new Color(0.6f, 0.6f, 0.6f);
            case 18: return new Color(0.5f, 0.5f, 0.5f);
            case 19: return new Color(0.4f, 0.4f, 0.4f);
            case 20: return new Color(0.3f, 0.3f, 0.3f);
            case 21: return new Color(0.2f, 0.2f, 0.2f);
            case 22: return new Color(0.1f, 0.1f, 0.1f);
            case 23: return new Color(0.0f, 0.0f, 0.0f);
            default: return defaultColor;
        }
    }

    public static string[] ASPECT_TEMPLATE = new string[] { "AUTO", "FULL", "4:3", "5:4", "15:9", "16:9", "16:10", "17:9" };

    /// <summary>
    /// Absolute values 0 to 7 name a template, so "-2" also gives "4:3"; larger values give a
    /// direction word chosen by sign and a shrink percentage of 100 - (num - 20) * 0.5, so "60"
    /// gives 80.
    /// </summary>
    public static string AspectConvert(string value) {
        // 定型比率の処理
        int num = Math.Abs(int.Parse(value));
        if (0 <= num && num < ASPECT_TEMPLATE.Length) return ASPECT_TEMPLATE[num];

        // 補正係数の処理
        string direction = int.Parse(value) >= 0 ? "垂直" : "水平";
        float magn = 100 - (num - 20) * 0.5f;
        return direction + magn + "%縮小";
    }
    
    public static Vector2 AspectToVector(string value) {
        // アスペクト比の最大を1.0fとする
        bool success = int.TryParse(value, out int num);
        Vector2 aspectMax = new Vector2(1.0f, 0.5625f);
        Vector2 result = new Vector2(16, 9);
        
        if (success) {
            // 定型比率の処理
            if (0 <= num && num <= 1) {
                result = new Vector2(16, 9);
            } else if (2 <= num && num <= 7) {
                string[] aspect = ASPECT_TEMPLATE[num].Split(':');
                result = new Vector2(float.Parse(aspect[0]), float.Parse(aspect[1]));
            }
            // 補正係数の処理
            else {
                // Codes outside 0 to 7 shrink one side: 60 gives 1 - 40 / 200 = 0.8, so a positive
                // code yields (1, 0.45) and a negative one (0.8, 0.5625).
                float period = 1.0f - (Math.Abs(num) - 20) / 200f;
                result = (0 <= num
                    ? new Vector2(1, period)
                    : new Vector2(period, 1)) * aspectMax;
            }
        }
        
        // アスペクト比が大きい方の比率が最大値を超えたら、もう一方の辺を補正する
        if (result.x * aspectMax.y >= result.y * aspectMax.x) {
            // A shape wider than 16:9 pins x to 1 and scales y; otherwise y is pinned to 0.5625,
            // so 4:3 ends as (0.75, 0.5625), and an unparsable string keeps 16:9.
            result.y = result.y / result.x * aspectMax.x;
            result.x = aspectMax.x;
        } else {
            result.x = result.x / result.y * aspectMax.y;
            result.y = aspectMax.y;
        }
        
        return result;
    }
    
    /// <summary>
    /// Reverses the shrink formula: (1, 0.5) gives period 0.5 and 200 * 0.5 + 20 = 120, so "+0120";
    /// the code is truncated and clamped to 20..180.
    /// </summary>
    public static string VectorToAspect(Vector2 vector) {
        int direction = vector.x > vector.y ? 1 : -1;
        float period = direction > 0 ? vector.y / vector.x : vector.x / vector.y;

        // Aspect is AUTO
        if (period >= 0.99f) return IntBodyFormated(0);
        
        // Correction Factor
        float magn = 200f * (1 - period) + 20;
        int num = Math.Min(Math.Max(20, (int)magn), 180);
        return IntBodyFormated(direction * num);
    }
}
