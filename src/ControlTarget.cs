/*
 * Draws and edits a rectangular on-screen target inside a parent RectTransform, and keeps its
 * geometry in the shared DataStore string dictionary. The target has a bordered background, an
 * optional title frame, an optional pair of sound bars and four corner resize handles.
 * ResetFromDataStore selects the pattern and input, parses the stored integers into scale and
 * position fields, and sets the base size and position through MoveLastSaved, Resize and Move.
 * Update rebuilds the whole layout from those fields every frame and, while FlagDataFlush is set,
 * writes size and position back as keys 'a', 'b' and 'c'. Corner resizing reads the snapshot
 * HoldDo takes, HoldEnd commits the shown size and position as the new base, and HevMessage
 * reports changed keys once and then clears the change flags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using Ookii.Dialogs;
using System.Runtime.InteropServices;
using System;
using System.Text.RegularExpressions;

public class ControlTarget : MonoBehaviour
{
    /// <summary>
    /// Container whose sizeDelta is the layout scale: border thickness, size percentages and stored
    /// positions are all relative to it. It must be assigned before Update, MoveLastSaved or a
    /// corner Resize runs.
    /// </summary>
    public GameObject parent = null;

    // ドラッグマージン
    private const float HOLD_MARGIN = 30;
    // サウンド位置の基準幅
    private const float SOUND_WIDTH_BASE = 20f;

    /// <summary>
    /// Key selectors for every DataStore lookup through HevData.RewritePatternID. inputID also
    /// indexes the four-entry color arrays, so it must be 0 to 3.
    /// </summary>
    private int patternID = 0;
    private int inputID = 0;

    /// <summary>
    /// リサイズ画像参照用変数
    /// </summary>
    UnityEngine.UI.Image[] imagesResizeMark;

    /// <summary>
    /// 背景枠サイズ基準値
    /// </summary>
    private float baseBorderSize;

    /// <summary>
    /// タイトルサイズ基準値
    /// </summary>
    private float baseTitleSize;
    /// <summary>
    /// タイトル位置基準値
    /// </summary>
    private Vector2 baseTitlePosition = Vector3.zero;

    /// <summary>
    /// サウンドサイズ基準値
    /// </summary>
    private float baseSoundSize;
    /// <summary>
    /// サウンド位置基準値
    /// </summary>
    private Vector2 baseSoundPosition = Vector3.zero;
    /// <summary>
    /// サウンド距離基準値
    /// </summary>
    private float baseSoundDistance;

    /// <summary>
    /// Trim fractions, read in thousandths into x, y, width and height from 'd', 'f', 'e' and 'g'.
    /// With d = 100 and e = 0, Update makes the background 0.9 of the width and places it at 0.55
    /// of it.
    /// </summary>
    private Rect baseTrimmingRect = new Rect();

    /// <summary>
    /// データ送信用
    /// </summary>
    private bool flagDataFlush = false;

    /// <summary>
    /// 移動ずみフラグ
    /// </summary>
    private bool isMoved = false;
    /// <summary>
    /// 移動先保存用
    /// </summary>
    private Vector2 baseMovePosition = Vector3.zero;

    /// <summary>
    /// リサイズずみフラグ
    /// </summary>
    private bool isResized = false;
    /// <summary>
    /// リサイズ先保存用
    /// </summary>
    private Vector2 baseResize;

    /// <summary>
    /// Fallback border and title-frame color for each inputID, passed to HevData.ToColor.
    /// </summary>
    private Color[] borderDefault = new Color[]
    {
        new Color(0.5f,    0.5f, 0f),
        new Color(0.5f,    0,    0.5f),
        new Color(0,       0.5f, 0.5f),
        new Color(0,       0.5f, 0f),
    };

    /// <summary>
    /// Background fill per inputID; the four entries differ only in brightness.
    /// </summary>
    private Color[] bgColor = new Color[]
    {
        new Color(1f,  0.644f,0),
        new Color(0.9f,0.5796f,0),
        new Color(0.8f,0.5152f,0),
        new Color(0.7f,0.4508f,0),
    };

    /// <summary>
    /// holdから解除時に保存せずに戻した際の値を保持
    /// </summary>
    private ResizeType baseConvertFromResizeType = ResizeType.none;
    /// <summary>
    /// Snapshot from HoldDo at drag start: the target's size, its center-based local position and
    /// the pointer position. Corner Resize and the anchor shift in Update both measure from these
    /// values.
    /// </summary>
    private Vector2 positionHolded = Vector2.zero;
    private Vector2 sizeHolded = Vector2.zero;
    private Vector2 mouseHolded = Vector2.zero;

    // Start is called before the first frame update
    void Start()
    {
        // リサイズ画像ファイル群
        imagesResizeMark = new UnityEngine.UI.Image[4];
        // Four handle squares are created in index order 0 to 3, and Update places them at
        // left-top, right-top, left-bottom and right-bottom, so Start must run before the first
        // Update.
        Transform ImageResizeMarkFrame = transform.Find("Canvas").Find("ImageResizeMarkFrame");
        for (int i = 0; i < 4; i++)
        {
            var gameObject = new GameObject();
            UnityEngine.UI.Image image = gameObject.AddComponent<UnityEngine.UI.Image>();
            image.color = new Color(0, 0.25f, 0.5f);
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(HOLD_MARGIN, HOLD_MARGIN);
            imagesResizeMark[i] = image;

            gameObject.transform.SetParent(ImageResizeMarkFrame);
            // Scale is reset to 1 after parenting so each handle keeps its HOLD_MARGIN by
            // HOLD_MARGIN size.
            gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        void ImageResizePosition(int idx, float x, float y)
        {
            imagesResizeMark[idx].GetComponent<RectTransform>().transform.localPosition = new Vector2(x, y);
        }

        string Key(char command)
        {
            return HevData.RewritePatternID("p0A" + command, patternID, inputID);
        }

        RectTransform recttrans = GetComponent<RectTransform>();
        Dictionary<string, string> store = DataStore.GetInstance().Data;

        Transform Canvas = transform.Find("Canvas");
        RectTransform canvasTrans = Canvas.GetComponent<RectTransform>();
        RectTransform backgroundTrans = Canvas.Find("ImageBackground").GetComponent<RectTransform>();
        RectTransform backgroundBorderTrans = Canvas.Find("ImageBackgroundBorder").GetComponent<RectTransform>();
        RectTransform titleFrameTrans = Canvas.Find("TitleFrame").GetComponent<RectTransform>();
        RectTransform textNameTrans   = Canvas.Find("TextName").GetComponent<RectTransform>();

        Vector2 sizeMother = parent.GetComponent<RectTransform>().sizeDelta;

        // Working copy of the base size; during a corner drag it is reshaped below without
        // changing baseResize.
        Vector2 resizeLocal = baseResize;

        // During a corner drag the size keeps the stored 'z' aspect: the two sides are summed,
        // scaled by 0.64 and split by the aspect vector. For example, (300, 200) with an aspect
        // vector of (1, 0.5) gives a total of 320 and a size of (320, 160).
        if (baseConvertFromResizeType != ResizeType.none)
        {
            Vector2 aspect = HevData.AspectToVector(store[HevData.RewritePatternID("p0Az", patternID, inputID)]);
            float totalSize = (resizeLocal.x + resizeLocal.y) * 0.64f;
            resizeLocal.x = totalSize * aspect.x;
            resizeLocal.y = totalSize * aspect.y;
        }

        // baseMovePosition is uncentered, and PositionConvert shifts it by half the parent size to
        // a center-based local position. For example, (960, 540) in a 1920 by 1080 parent becomes
        // (0, 0).
        Vector2 Position = PositionConvert(baseMovePosition);

        // Border thickness in both axes scales with the parent width only; for example, 'h' = 10
        // in a 1920-wide parent gives 0.01 × 1920 = 19.2.
        Vector2 borderScale = new Vector2(1f, 1f) * sizeMother.x * baseBorderSize;

        // Keeps the corner opposite the dragged handle fixed. The position is the top-left corner
        // with y rising upward, so a left handle moves x left by the width gained and a top handle
        // moves y up by the height gained. A right-bottom drag needs no shift.
        switch (baseConvertFromResizeType)
        {
            case ResizeType.leftTop:
                Position.x -= resizeLocal.x - sizeHolded.x;
                Position.y += resizeLocal.y - sizeHolded.y;
                break;
            case ResizeType.rightTop:
                Position.y += resizeLocal.y - sizeHolded.y;
                break;
            case ResizeType.leftBottom:
                Position.x -= resizeLocal.x - sizeHolded.x;
                break;
            case ResizeType.rightBottom:
                break;
        }

        // A non-positive side hides the whole canvas and returns before layout and before any data
        // flush; HoldCheck then reports no hold.
        if (resizeLocal.x <= 0 || resizeLocal.y <= 0)
        {
            Canvas.gameObject.SetActive(false);
            return;
        }
        Canvas.gameObject.SetActive(true);

        float mainAspectWH = resizeLocal.x / resizeLocal.y;

        Vector2 mainParcent = HevData.AspectToVector("+0000");

        recttrans.localPosition = Position;

        // Both sides are divided by the parent width, the same base MoveLastSaved multiplies by,
        // and the larger ratio becomes rate. The flush stores 'a' = round((rate - 1) × 1000), so a
        // rate of 1.05 stores 50.
        float w1 = resizeLocal.x / sizeMother.x / mainParcent.x;
        float w2 = resizeLocal.y / sizeMother.x / mainParcent.y;
        float rate = Mathf.Max(w1, w2);

        Vector2 trimRate = new Vector2(1 - baseTrimmingRect.x + baseTrimmingRect.width, 1 - baseTrimmingRect.y + baseTrimmingRect.height);
        Vector2 trimPosition = new Vector2(0.5f + (baseTrimmingRect.x+ baseTrimmingRect.width)*0.5f,0.5f+(baseTrimmingRect.y+ baseTrimmingRect.height)*0.5f);
        recttrans.sizeDelta = resizeLocal;
        backgroundTrans.sizeDelta = resizeLocal * trimRate;
        // The canvas height is added so the background is placed from the canvas top, and y is
        // negated because the target extends downward from its top-left corner.
        backgroundTrans.localPosition = new Vector2(resizeLocal.x * trimPosition.x, -resizeLocal.y * trimPosition.y + canvasTrans.sizeDelta.y);
        // The border image is the trimmed background plus one border thickness on each side, at
        // the same position, so it shows as a rim around the background.
        backgroundBorderTrans.sizeDelta = resizeLocal*trimRate + borderScale*2;
        backgroundBorderTrans.localPosition = backgroundTrans.localPosition;

        titleFrameTrans.localPosition = new Vector2(resizeLocal.x * 0.5f + canvasTrans.sizeDelta.x * 0.5f , canvasTrans.sizeDelta.y - SOUND_WIDTH_BASE);
        // The name text sits at the target's center, pushed 50 to the right.
        textNameTrans.localPosition   = new Vector2(resizeLocal.x * 0.5f + 50, -resizeLocal.y * 0.5f + canvasTrans.sizeDelta.y);

        RectTransform titleFrameScale = Canvas.Find("TitleFrame").GetComponent<RectTransform>();
        RectTransform titleBackTrans = titleFrameScale.Find("ImageBackground").GetComponent<RectTransform>();
        RectTransform titleTextTrans = titleFrameScale.Find("TextTitle").GetComponent<RectTransform>();

        Rect titleRect = TitleRect();

        // The title frame is centered on the target and offset by baseTitlePosition as a fraction
        // of the size; 'l' = 100 gives 0.5, which puts it on the right edge.
        titleFrameScale.localPosition = new Vector2(resizeLocal.x * (0.5f + baseTitlePosition.x), -resizeLocal.y * (0.5f + baseTitlePosition.y));
        // TitleRect returns x = 0 and y = -height/2, so the background is raised by 15 minus half
        // its height. A 17-high single line is raised by 6.5.
        titleBackTrans.localPosition = new Vector2(-titleRect.x, titleRect.y + 15);
        titleBackTrans.sizeDelta = new Vector2(titleRect.width -2, titleRect.height);
        titleTextTrans.localPosition = new Vector2(0, 0);
        titleTextTrans.sizeDelta = resizeLocal;
        // Scaling the whole frame by 1 + 'k'/50 resizes the text and its background together.
        titleFrameScale.localScale = new Vector3(baseTitleSize, baseTitleSize, 1);

        RectTransform soundFrameTrans = Canvas.Find("SoundFrame").GetComponent<RectTransform>();
        soundFrameTrans.localPosition = new Vector2(resizeLocal.x * (0.5f + baseSoundPosition.x), -resizeLocal.y * (0.5f + baseSoundPosition.y));

        RectTransform soundImageLTrans = soundFrameTrans.Find("ImageSoundL").GetComponent<RectTransform>();
        RectTransform soundImageRTrans = soundFrameTrans.Find("ImageSoundR").GetComponent<RectTransform>();
        var adjustRate = 0.85f;
        // Since resizeLocal.x / mainAspectWH equals the height, the bar offset is
        // baseSoundDistance × height × 0.85. For example, 'v' = 100 and a height of 200 put the
        // bars 85 left and right of the frame center.
        float ditanceNum = baseSoundDistance * resizeLocal.x / mainAspectWH * adjustRate;

        // Bar height is the target height times 0.5 + 's'/50, so 's' = 25 gives the full height.
        soundImageLTrans.sizeDelta = new Vector2(SOUND_WIDTH_BASE, resizeLocal.y * baseSoundSize);
        soundImageLTrans.localPosition = new Vector2(- ditanceNum, 0);
        soundImageRTrans.sizeDelta = new Vector2(SOUND_WIDTH_BASE, resizeLocal.y * baseSoundSize);
        soundImageRTrans.localPosition = new Vector2(ditanceNum, 0);

        // Handles sit at the corners of the bordered box, moved 15 (half of HOLD_MARGIN) inward on
        // each axis, in the ResizeType corner order.
        float newWidthAdj = 15;
        ImageResizePosition(0, - borderScale.x + newWidthAdj, borderScale.y - newWidthAdj);
        ImageResizePosition(1, resizeLocal.x + borderScale.x - newWidthAdj, borderScale.y - newWidthAdj);
        ImageResizePosition(2, - borderScale.x + newWidthAdj, -resizeLocal.y - borderScale.y + newWidthAdj);
        ImageResizePosition(3, resizeLocal.x + borderScale.x - newWidthAdj, -resizeLocal.y - borderScale.y + newWidthAdj);

        // Only while FlagDataFlush is set does each frame write 'a', 'b' and 'c' back into the
        // store, recomputed from the laid-out size and position.
        if (flagDataFlush)
        {
            int aspectValue = Mathf.RoundToInt((rate - 1) * 1000);
            store[Key('a')] = HevData.IntBodyFormated(aspectValue, false);

            float rePX = recttrans.localPosition.x / sizeMother.x;
            float rePY = recttrans.localPosition.y / sizeMother.y;

            // Adding half of w1 turns the left-edge fraction into a horizontal center offset in
            // thousandths, the value MoveLastSaved reads as 'b'. In a 1000-wide parent, x = -100
            // and w1 = 0.2 give 0. 'c' is computed the same way with y negated, so upward is
            // negative.
            rePX = (rePX + w1 * 0.5f) * 1000;
            rePY = (w2 * 0.5f - rePY) * 1000;
            store[Key('b')] = HevData.IntBodyFormated(Mathf.RoundToInt(rePX), false);
            store[Key('c')] = HevData.IntBodyFormated(Mathf.RoundToInt(rePY), false);
        }
    }

    /// <summary>
    /// サウンド名の文字列を変更する
    /// </summary>
    /// <param name="text"></param>
    public void ChangeShowName(string text)
    {
        // Sets the TextName label, which is a UI Text component, unlike the TextMeshPro title.
        transform.Find("Canvas").Find("TextName").GetComponent<Text>().text = text;
    }

    /// <summary>
    /// Write-only switch for the per-frame write-back in Update.
    /// </summary>
    public bool FlagDataFlush { set => flagDataFlush = value; }

    /// <summary>
    /// Must run before Update and HevMessage rely on patternID and inputID. Each Conv parses a
    /// stored integer and throws if the key is missing or does not hold an integer.
    /// </summary>
    public void ResetFromDataStore(int patternID, int inputID)
    {
        this.patternID = patternID;
        this.inputID = inputID;

        Dictionary<string, string> store = DataStore.GetInstance().Data;

        int Conv(char command)
        {
            return int.Parse(store[HevData.RewritePatternID("p0A" + command, patternID, inputID)]);
        }

        // パターンのデータ

        Color   BorderColor     = HevData.ToColor(Conv('i'), borderDefault[inputID]);
        // Each stored integer is scaled for its field. Border size is in thousandths, title scale
        // is 1 + k/50 and sound scale is 0.5 + s/50. l, m, t, u and v are divided by 200, so 'l' =
        // -100 gives -0.5.
        float   BorderScale     = Conv('h') / 1000f;
        bool    TitleActive     = Conv('j') != 0;
        float   TitleScale      = 1 + Conv('k') / 50f;
        float   TitlePositionX  = Conv('l') / 200f;
        float   TitlePositionY  = Conv('m') / 200f;
        Color   FontColor       = HevData.ToColor(Conv('n'), Color.white);
        Color   TitleFrameColor = HevData.ToColor(Conv('o'), borderDefault[inputID]);
        bool    SoundActive     = Conv('r') != 0;
        float   SoundScale      = 0.5f + Conv('s') / 50f;
        float   SoundPositionX  = Conv('t') / 200f;
        float   SoundPositionY  = Conv('u') / 200f;
        float   SoundDistance   = Conv('v') / 200f;

        // Loads size and position from the live data rather than the saved stack, and clears any
        // corner-drag state through Resize.
        MoveLastSaved(true);

        transform.Find("Canvas").Find("ImageBackground")
            .GetComponent<Image>().color = bgColor[inputID];
        transform.Find("Canvas").Find("ImageBackgroundBorder")
            .GetComponent<Image>().color = BorderColor;
        baseBorderSize = BorderScale;

        transform.Find("Canvas").Find("TitleFrame").gameObject.SetActive(TitleActive);
        baseTitleSize = TitleScale;
        baseTitlePosition = new Vector2(TitlePositionX, TitlePositionY);
        transform.Find("Canvas").Find("TitleFrame")
            .Find("TextTitle").GetComponent<TextMeshProUGUI>().color = FontColor;
        transform.Find("Canvas").Find("TitleFrame")
            .Find("ImageBackground").GetComponent<Image>().color = TitleFrameColor;

        transform.Find("Canvas").Find("SoundFrame").gameObject.SetActive(SoundActive);
        baseSoundSize     = SoundScale;
        baseSoundPosition = new Vector2(SoundPositionX, SoundPositionY);
        baseSoundDistance = SoundDistance;

        // The Rect arguments are x, y, width and height, filled from 'd', 'f', 'e' and 'g' in that
        // order.
        baseTrimmingRect = new Rect(Conv('d')/1000f, Conv('f')/1000f, Conv('e')/1000f, Conv('g')/1000f);

        TextMeshProUGUI text = transform.Find("Canvas").Find("TitleFrame").Find("TextTitle").GetComponent<TextMeshProUGUI>();
        string textValue = DataStore.GetInstance().Data[HevData.RewriteInputID("i0Fc", inputID)];
        // A title of 16 or more characters gets a line break after its 16th character, and its
        // spaces become transparent underscores so TextMeshPro keeps their width. Shorter titles
        // are shown unchanged.
        if (textValue.Length >= 16)
        {
            textValue = textValue.Insert(16, "\n");
            textValue = textValue.Replace(" ", "<color=#00000000>_</color>");
        }
        text.text = textValue;
    }

    /// <summary>
    /// 最終保存値にもどす
    /// </summary>
    public void MoveLastSaved(bool isCurrentValue = false)
    {
        // With isCurrentValue false the method reads the saved stack, and with true it reads the
        // live data, so the default call restores the last saved state.
        Dictionary<string, string> store = isCurrentValue == false? DataStore.GetInstance().data.patternDataStack: DataStore.GetInstance().data.data;

        int Conv(char command)
        {
            return int.Parse(store[HevData.RewritePatternID("p0A" + command, patternID, inputID)]);
        }

        Vector2 aspectV = HevData.AspectToVector(store[HevData.RewritePatternID("p0Az", patternID, inputID)]);

        RectTransform tMotherTrans = parent.GetComponent<RectTransform>();
        float motherWidth = tMotherTrans.sizeDelta.x;
        float motherHeight = tMotherTrans.sizeDelta.y;
        // Both sides derive from the parent width as (1 + 'a'/1000) × width × aspect. With a
        // 1000-wide parent, 'a' = 0 and an aspect vector of (0.5, 0.25), the size is (500, 250).
        float parcentWidth = 1 + Conv('a') / 1000f;
        float parcentX = Conv('b') / 1000f;
        float parcentY = Conv('c') / 1000f;
        float width = parcentWidth * tMotherTrans.sizeDelta.x * aspectV.x;
        float hight = parcentWidth * tMotherTrans.sizeDelta.x * aspectV.y;

        Resize(new Vector2(width, hight));
        // 'b' and 'c' are center offsets from the parent center in thousandths of its width and
        // height, with 'c' positive downward. Subtracting half the size from the center gives the
        // top-left corner, in the uncentered coordinates Move expects.
        Move(new Vector2(motherWidth * 0.5f + parcentX * motherWidth - width * 0.5f, motherHeight * 0.5f - parcentY * motherHeight + hight * 0.5f));
    }

    private string ReplacedTitle()
    {
        string textValue = DataStore.GetInstance().Data[HevData.RewriteInputID("i0Fc", inputID)];
        // A shorter title is padded with spaces to 32 characters. Each half is trimmed of
        // surrounding whitespace.
        string textValueUpper = textValue.PadRight(32, ' ').Substring(0, 16);
        string textValueLower = textValue.PadRight(32, ' ').Substring(16, 16);

        // Characters past the 32nd are dropped. The pattern only matches a half with no inner
        // whitespace, so a half such as "AB CD" is returned unchanged, padding included.
        string trimStrU = Regex.Replace(textValueUpper, @"^\s*([^\s]*)\s*$", "$1");
        string trimStrL = Regex.Replace(textValueLower, @"^\s*([^\s]*)\s*$", "$1");
        int valLenU = trimStrU.Length;
        int valLenL = trimStrL.Length;

        // Two non-empty halves are joined with a line break, and an all-blank title gives an empty
        // string.
        if (0 < valLenU && 0 < valLenL)
        {
            return trimStrU + "\n" + trimStrL;
        }
        else if (0 < valLenU)
        {
            return trimStrU;
        }
        else if (0 < valLenL)
        {
            return trimStrL;
        }
        return "";
    }

    /// <summary>
    /// 文字列から文字位置を取得し位置を返す
    /// </summary>
    /// <returns></returns>
    private Rect TitleRect()
    {
        string titleText = DataStore.GetInstance().Data[HevData.RewriteInputID("i0Fc", inputID)];
        // The title is treated as two fixed 16-character lines, a shorter one padded with spaces.
        // A space (0x20) is the only character treated as blank.
        string textValueUpper = titleText.PadRight(32, ' ').Substring(0, 16);
        string textValueLower = titleText.PadRight(32, ' ').Substring(16, 16);

        int memoryStart = 0;
        int memoryEnd = 0;
        int memoryStart2 = 0;
        int memoryEnd2 = 0;
        bool titleUpperText = false;
        bool titleLowerText = false;

        // Finds the first and last non-space index of each line; a line of only spaces leaves its
        // flag false.
        for (int i = 0; i < 16; i++)
        {
            if (textValueUpper[i] != 0x20)
            {
                memoryStart = i;
                titleUpperText = true;
                break;
            }
        }

        for (int i = 15; i >= 0; i--)
        {
            if (textValueUpper[i] != 0x20)
            {
                memoryEnd = i;
                titleUpperText = true;
                break;
            }
        }

        for (int i = 0; i < 16; i++)
        {
            if (textValueLower[i] != 0x20)
            {
                memoryStart2 = i;
                titleLowerText = true;
                break;
            }
        }

        for (int i = 15; i >= 0; i--)
        {
            if (textValueLower[i] != 0x20)
            {
                memoryEnd2 = i;
                titleLowerText = true;
                break;
            }
        }

        // memoryRight and memoryLeft measure how far the text on either line reaches left and
        // right of column 8, and each is 0 when no line has text.
        int memoryRight = Math.Min((titleUpperText ? memoryStart : int.MaxValue), (titleLowerText ? memoryStart2 : int.MaxValue));
        memoryRight = (int.MaxValue != memoryRight) ? 8 - memoryRight : 0;
        int memoryLeft = Math.Max((titleUpperText ? memoryEnd : int.MinValue), (titleLowerText ? memoryEnd2 : int.MinValue));
        memoryLeft = (int.MinValue != memoryLeft) ? memoryLeft - 8 : 0; 
        int lineNum = (titleUpperText ? 1 : 0) + (titleLowerText ? 1 : 0);

        // TrimStart and TrimEnd remove all whitespace, not only spaces, and the width counts the
        // longer trimmed line. For example, "  HELLO" gives a length of 5 and a single-line size
        // of (60, 17).
        var upperLength = textValueUpper.TrimStart().TrimEnd().Length;
        var lowerLength = textValueLower.TrimStart().TrimEnd().Length;
        var projectedLength = upperLength >= lowerLength ? upperLength : lowerLength;

        Vector2 size;
        switch (lineNum)
        {
            case 1:
                size = new Vector2((10 * projectedLength + 10), 17);
                break;
            case 2:
                size = new Vector2((10 * projectedLength + 10), 29);
                break;
            // With no visible line both reaches are 0, so the size is (10, 0).
            default:
                size = new Vector2((memoryLeft + memoryRight) * 10 + 10, 0);
                break;
        }
        // The rect is vertically centered on its origin: x is 0 and y is minus half the height.
        return new Rect(new Vector2(0, -size.y * 0.5f), size);
    }

    /// <summary>
    /// エイリアス移動
    /// </summary>
    /// <param name="position"></param>
    public void Move(Vector2 position)
    {
        // The position is in uncentered parent coordinates, and Update converts it each frame.
        // isMoved makes the next HevMessage report 'b' and 'c'.
        baseMovePosition = position;
        isMoved = true;
    }

    /// <summary>
    /// Center-based local position as laid out by the last Update, not the value passed to Move.
    /// </summary>
    public Vector2 Position
    {
        get
        {
            var p = GetComponent<RectTransform>().localPosition;
            return new Vector2(p.x, p.y);
        }
    }

    public Color BackgroundColor
    {
        get 
        {
            return transform.Find("Canvas").Find("ImageBackground").GetComponent<Image>().color;
        }
    }

    /// <summary>
    /// エイリアスリサイズ
    /// </summary>
    /// <param name="size"></param>
    public void Resize(Vector2 size, ResizeType convertFromResizeType = ResizeType.none)
    {
        // Without a corner the size is used as given. With a corner, size is the current pointer
        // position, and the new size is computed from the HoldDo snapshot.
        if (convertFromResizeType == ResizeType.none)
        {
            baseResize = size;
        }
        else
        {
            Vector2 positionLocal = positionHolded;
            Vector2 resizeLocal = size - positionLocal;
            Vector2 motherRect = parent.GetComponent<RectTransform>().sizeDelta;

            // 親座標系
            Vector2 mousePosWorld = mouseHolded - motherRect * 0.5f;
            Vector2 endPointWorld = positionHolded + new Vector2(sizeHolded.x, -sizeHolded.y) - mousePosWorld;
            Vector2 startPointWorld = positionHolded - mousePosWorld;
            // 自分座標系
            Vector2 resize = new Vector2();
            // Each case reduces to the held size plus the pointer's travel away from the opposite
            // edge. For a right-bottom drag, width = sizeHolded.x + size.x - mouseHolded.x and
            // height = sizeHolded.y + mouseHolded.y - size.y. A 300-wide target dragged from x 500
            // to 540 becomes 340 wide.
            switch (convertFromResizeType)
            {
                case ResizeType.leftTop:
                    resize.x = -resizeLocal.x + motherRect.x  - (mouseHolded.x - positionHolded.x - sizeHolded.x) - (startPointWorld.x  * 2);
                    resize.y = resizeLocal.y - (mouseHolded.y - positionHolded.y - sizeHolded.y);
                    break;
                case ResizeType.rightTop:
                    resize.x = resizeLocal.x - (motherRect.x * 0.5f) + endPointWorld.x;
                    resize.y = resizeLocal.y - (mouseHolded.y - positionHolded.y - sizeHolded.y);
                    break;
                case ResizeType.leftBottom:
                    resize.x = -resizeLocal.x + motherRect.x  - (mouseHolded.x - positionHolded.x - sizeHolded.x) - (startPointWorld.x  * 2);
                    resize.y = -resizeLocal.y + (motherRect.y * 0.5f) - endPointWorld.y;
                    break;
                case ResizeType.rightBottom:
                    resize.x = resizeLocal.x - (motherRect.x * 0.5f) + endPointWorld.x;
                    resize.y = -resizeLocal.y + (motherRect.y * 0.5f) - endPointWorld.y;
                    break;
            }
            // Each side is at least 80, and the shorter side is at least 0.2 of the longer, so
            // (500, 80) becomes (500, 100). Update then reshapes this size to the stored aspect.
            resize.x = Math.Max(80, resize.x);
            resize.y = Math.Max(80, resize.y);

            const float MINSIZE = 0.2f;
            if(resize.x < resize.y * MINSIZE)
            {
                resize.x = resize.y * MINSIZE;
            }
            if (resize.y < resize.x * MINSIZE)
            {
                resize.y = resize.x * MINSIZE;
            }

            baseResize = resize;
        }
        // Recording the corner keeps Update in drag mode until HoldEnd, and isResized makes the
        // next HevMessage report 'a' and 'z'.
        baseConvertFromResizeType = convertFromResizeType;
        isResized = true;
    }

    /// <summary>
    /// HEVなメッセージ配列を取得する
    /// </summary>
    /// <returns></returns>
    public string[] HevMessage()
    {
        // A resize adds 'a' and 'z', plus 'b' and 'c' when there was no move, since the stored
        // center depends on the size. A move adds 'b' and 'c', so each key appears at most once.
        List<char> commands = new List<char>();

        if (isResized)
        {
            isResized = false;
            commands.Add('a');
            commands.Add('z');
            if (!isMoved) 
            {
                commands.Add('b');
                commands.Add('c');
            }
        }
        if (isMoved)
        {
            isMoved = false;
            commands.Add('b');
            commands.Add('c');
        }

        if (0 < commands.Count)
        {
            string[] returns = new string[commands.Count];
            Dictionary<string, string> store = DataStore.GetInstance().Data;
            for (int i = 0; i < commands.Count; i++)
            {
                // Each entry is "#", then the key, then its current stored value; 'a', 'b' and 'c'
                // hold what the last flushing Update wrote. The method returns null when nothing
                // changed, and clearing the flags means each change is reported only once.
                string key = HevData.RewritePatternID("p0A" + commands[i], patternID, inputID);
                returns[i] = "#" + key + store[key];
            }
            return returns;
        }
        return null;
    }

    /// <summary>
    /// The corner values follow the handle indices in Update, from leftTop as handle 0 to
    /// rightBottom as handle 3.
    /// </summary>
    public enum ResizeType{
        none,
        leftTop,
        rightTop,
        leftBottom,
        rightBottom,
    }

    /// <summary>
    /// Result of HoldCheck; diffPosition is the pointer's offset from the target's top-left corner,
    /// not counting the border.
    /// </summary>
    public struct HoldProperty {
        public bool isHold;
        public ResizeType resizeType;
        public Vector2 diffPosition;
    }

    /// <summary>
    /// ドラッグ判定を行う
    /// </summary>
    /// <param name="position">マウスポインタ位置</param>
    /// <returns>ドラッグ判定、リサイズ位置</returns>
    public HoldProperty HoldCheck(Vector2 position)
    {
        HoldProperty retProp = new HoldProperty();

        // An inactive canvas, which means a non-positive size, cannot be held.
        if (!transform.Find("Canvas").gameObject.activeSelf)
        {
            retProp.isHold = false;
            return retProp;
        }

        Vector2 motherRect = transform.parent.GetComponent<RectTransform>().sizeDelta;
        RectTransform recttrans = GetComponent<RectTransform>();
        // The hit box is the target grown by one border thickness on every side: its top-left
        // corner moves left and up, and its size grows by twice the thickness.
        Vector3 targetPosition = recttrans.localPosition + (new Vector3(-motherRect.x, motherRect.x, 0) * baseBorderSize);
        Vector3 targetRect = recttrans.sizeDelta + (new Vector2(motherRect.x, motherRect.x) * baseBorderSize * 2);
        Vector2 pointerPosition = PositionConvert(position);

        if ((targetPosition.x <= pointerPosition.x) && (pointerPosition.x <= targetPosition.x + targetRect.x) &&
           (targetPosition.y - targetRect.y <= pointerPosition.y) && (pointerPosition.y <= targetPosition.y))
        {
            retProp.isHold = true;
            // Adding the thickness back cancels the border offset, so diffPosition is the pointer
            // minus the unbordered local position.
            retProp.diffPosition = pointerPosition - new Vector2(targetPosition.x, targetPosition.y) + (new Vector2(-motherRect.x, motherRect.x) * baseBorderSize);
            retProp.resizeType = ResizeType.none;

            float distanceL = targetPosition.x - pointerPosition.x;
            float distanceR = targetPosition.x + targetRect.x - pointerPosition.x;
            float distanceT = targetPosition.y - pointerPosition.y;
            float distanceB = targetPosition.y - targetRect.y - pointerPosition.y;

            // Each flag is true within HOLD_MARGIN of that edge inside the box. Only a left or
            // right flag combined with a top or bottom flag picks a corner, so a hit near one edge
            // alone stays a move. On a box narrower than two margins, left wins over right and top
            // over bottom.
            bool isLeft   = -HOLD_MARGIN <= distanceL;
            bool isRight  =                  distanceR <= HOLD_MARGIN;
            bool isTop    =                 distanceT <= HOLD_MARGIN;
            bool isBottom =  -HOLD_MARGIN <= distanceB;

            if (isLeft)
            {
                if (isTop)
                {
                    retProp.resizeType = ResizeType.leftTop;
                }
                else if (isBottom)
                {
                    retProp.resizeType = ResizeType.leftBottom;
                }
            }
            else if (isRight)
            {
                if (isTop)
                {
                    retProp.resizeType = ResizeType.rightTop;
                }
                else if (isBottom)
                {
                    retProp.resizeType = ResizeType.rightBottom;
                }
            }
        }

        return retProp;
    }

    /// <summary>
    /// 掴み動作をしたときに呼ばれる
    /// </summary>
    /// <param name="mouseHolded"></param>
    public void HoldDo(Vector2 mouseHolded)
    {
        // Snapshot read by corner Resize and by the anchor shift in Update; it must be taken
        // before the first corner Resize of a drag.
        sizeHolded = GetComponent<RectTransform>().sizeDelta;
        positionHolded = GetComponent<RectTransform>().localPosition;
        this.mouseHolded = mouseHolded;
    }

    /// <summary>
    /// ドラッグを離した時に呼ばれる
    /// </summary>
    /// <returns></returns>
    public void HoldEnd()
    {
        Vector2 motherRect = transform.parent.GetComponent<RectTransform>().sizeDelta;
        RectTransform recttrans = GetComponent<RectTransform>();
        
        // Commits what Update last laid out, including the aspect reshape, as the new base. Adding
        // half the parent size returns the position to the uncentered coordinates that
        // PositionConvert removes. Resetting the resize type ends drag mode, and the change flags
        // stay as Move and Resize left them.
        baseResize = recttrans.sizeDelta;
        baseMovePosition = recttrans.localPosition + new Vector3(motherRect.x * 0.5f, motherRect.y * 0.5f, 0);
        baseConvertFromResizeType = ResizeType.none;
    }

    /// <summary>
    /// 座標値を中央から取るように変換する
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    private Vector2 PositionConvert(Vector2 position)
    {
        // Subtracts half the parent size, so (100, 50) in a 1000 by 500 parent gives (-400, -200).
        Vector2 sizeMother = transform.parent.GetComponent<RectTransform>().sizeDelta;
        return new Vector2(position.x - sizeMother.x / 2, position.y - sizeMother.y / 2);
    }
}
