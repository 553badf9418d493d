/*
 * Validates the IP address and port fields of a socket settings form. While the user types, the IP
 * field accepts only digits and periods through onValidateInput. When editing ends, IPOnEndEdit
 * and PortOnEndEdit parse the text, clamp the values into range, rewrite the field, and show or
 * hide the matching error object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class SocketOptionsValidation : MonoBehaviour
{
    public InputField ipInput;
    public InputField portInput;

    public GameObject ipErrorMsg;
    public GameObject portErrorMsg;

    void Start()
    {
        // Registered on the IP field only; the port field gets no per-character filter in this
        // class.
        ipInput.onValidateInput += MyValidate;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void IPOnEndEdit()
    {
        string ip = ipInput.text;

        // ピリオドの数をカウント
        int count = 0;
        foreach (char letter in ip)
        {
            if (letter == '.')
            {
                ++count;
            }
        }

        // ピリオドの数が足りていれば実行する
        if (count == 3)
        {
            string[] ipStrArray = ip.Split('.');

            // IPストリングを各要素ごとに確認して変換
            for (int i = 0; i < ipStrArray.Length; i++)
            {
                // 数字に変換（変換不能ならエラー）
                int convertedNumber;
                try
                {
                    // An empty part, as in "10..0.1", throws FormatException and shows the error.
                    convertedNumber = System.Convert.ToInt32(ipStrArray[i]);
                }
                // 入力が数字でないなら
                catch (System.FormatException)
                {
                    ipErrorMsg.SetActive(true);
                    return;
                }
                // 数値が大きすぎるなら
                catch (System.OverflowException)
                {
                    ipErrorMsg.SetActive(true);
                    return;
                }

                // IP形式に収まるか
                if(convertedNumber >= 0 && convertedNumber <= 255)
                {
                    // 収まる場合はテキストに戻す
                    ipStrArray[i] = convertedNumber.ToString();
                }
                // 収まらないなら収める
                else if(convertedNumber < 0)
                {
                    // 最低値を入れる
                    ipStrArray[i] = "0";
                }
                else if (convertedNumber > 255)
                {
                    // 最高値を入れる
                    ipStrArray[i] = "255";
                }
            }

            // 入力欄に結合したものを入れる
            ipInput.text = ipStrArray[0] + "." + ipStrArray[1] + "." + ipStrArray[2] + "." + ipStrArray[3];
            // The error is hidden only after all four parts have parsed; any other period count
            // falls through to show it.
            ipErrorMsg.SetActive(false);
            return;
        }

        ipErrorMsg.SetActive(true);
        return;
    }

    public void PortOnEndEdit()
    {
        // Empty, non-numeric or too large text shows the error, as the IP field does.
        int port;
        if (!int.TryParse(portInput.text, out port))
        {
            portErrorMsg.SetActive(true);
            return;
        }
        // A value that parses but lies outside 0..65535 is clamped with the error hidden, so 70000
        // becomes 65535 and -5 becomes 0.
        portErrorMsg.SetActive(false);

        if (port < 0)
        {
            portInput.text = "0";
            return;
        }
        else if (port > 65535)
        {
            portInput.text = "65535";
            return;
        }
    }

    //IPのInputFiledによる入力テキスト規制
    private char MyValidate(string input, int charIndex, char addedChar)
    {
        //新たに入力された文字（addedChar)を、引数として(IsTitleStringOK)を呼び出す
        if (IsTitleStringOK(addedChar.ToString()))
        {
            //入力を許可
            return addedChar;
        }
        else
        {
            // 入力できない制御文字は受け取らない
            return '\0';
        }
    }

    //入力文字判定メソッド
    public static bool IsTitleStringOK(string title)
    {
        //文字数を制限したかったら記述
        if (title.Length > 15)
        {
            return false;
        }

        //入力された文字のみでバイト配列を作る
        byte[] titleByte = Encoding.UTF8.GetBytes(title);

        //作成されたバイト配列を一つずつ見てく
        foreach (byte charByte in titleByte)
        {
            //0123456789.のみを許可する
            if (charByte == 46 || (charByte >= 48 && charByte <= 57))
            {
                // Returns on the first allowed byte. With the single character MyValidate passes,
                // that byte decides the answer, and no byte of a multibyte UTF-8 character ever
                // matches.
                return true;
            }
        }
        // No allowed byte, or an empty string, gives false. MyValidate then returns '\0', which
        // the input field treats as rejecting the character.
        return false;
    }
}
