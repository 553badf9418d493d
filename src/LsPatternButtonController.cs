/*
 * Keeps the button highlights of a layout set screen: one pattern background at a time, and either
 * one input background or the layout info background. These methods never leave an input
 * background and the layout info background lit together. Start selects pattern 0.
 */
using UnityEngine;

public class LsPatternButtonController : MonoBehaviour
{
    // 入出力の情報ボタン
    public GameObject lsLayoutButtonBg;
    // 入出力のボタン
    public GameObject[] inputButtonBGs;
    // パターンのボタン
    public GameObject[] patternButtonBGs;

    // Start is called before the first frame update
    void Start()
    {
        SelectPattern(0);
    }

    // パターンを選択する時の処理
    public void SelectPattern(int index)
    {
        // 一旦すべて消しておく
        for (int i = 0; i < patternButtonBGs.Length; ++i)
        {
            patternButtonBGs[i].SetActive(false);
        }
        patternButtonBGs[index].SetActive(true);
    }

    // 入力を選択する時の処理
    public void SelectInput(int index)
    {
        // Lighting an input turns the layout info background off; LsLayoutButtonAction does the
        // reverse.
        lsLayoutButtonBg.SetActive(false);
        for (int i = 0; i < inputButtonBGs.Length; ++i)
        {
            inputButtonBGs[i].SetActive(false);
        }
        inputButtonBGs[index].SetActive(true);
    }

    // 入出力の情報ボタンを押したときの処理
    public void LsLayoutButtonAction()
    {
        for (int i = 0; i < inputButtonBGs.Length; ++i)
        {
            inputButtonBGs[i].SetActive(false);
        }
        lsLayoutButtonBg.SetActive(true);
    }
}
