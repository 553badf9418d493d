using UnityEngine;

/// <summary>
/// 入力タイトル設定ボタンの動作管理
/// </summary>
public class GpTextFieldAction : MonoBehaviour
{
    // 入力タイトルのID（LayoutSetManagerが選択中の入力に書き換える）
    public string fieldId = "";

    /// <summary>
    /// ボタンがクリックされたら選択中の入力のタイトルでオプションポップアップを起動する。
    /// </summary>
    public void FieldClickFunc()
    {
        HevOptionPopup hevOptionPopup = HevOptionPopup.GetInstance();
        hevOptionPopup.SetActive(true, -1, -1);
        // The ID is an input ID, already rewritten for the selected input, so it is passed as is.
        hevOptionPopup.ActiveByID(fieldId);
    }
}
