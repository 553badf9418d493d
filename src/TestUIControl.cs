/*
 * Lets the user move, resize and stack INPUT_NUM on-screen windows with the mouse, and opens an
 * option popup on a short click. Start clones one window per input. Each Update maps the mouse
 * into canvas coordinates, then uses PriorityControl's ordering to find the topmost window under
 * the cursor. It tracks the grabbed window across frames through nowHold and nowHoldIndex, sets
 * the cursor image and streams the held window's messages to HevConnect while connected. Windows
 * show stored data only after ResetPattern is given a pattern ID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

//-----OLD-----
public class TestUIControl:MonoBehaviour{
	public Texture2D cursorMoveTexture;
	public Texture2D cursorResizeTexture;
	public Texture2D cursorResizeRevTexture;

	/// <summary>
	/// Parallel to controlTargetScripts: the same index is the same window, and that index is also
	/// the window number passed to ResetFromDataStore.
	/// </summary>
	GameObject[] controlTargets;
	ControlTarget[] controlTargetScripts;
	/// <summary>
	/// The hold captured at mouse-down and kept until mouse-up; null means nothing is grabbed.
	/// </summary>
	ControlTarget.HoldProperty? nowHold;
	/// <summary>
	/// Popup state at the end of the previous frame; a release opens the popup only if it was
	/// closed then too, so a popup that closed this frame is not reopened by the same click.
	/// </summary>
	private bool isLastHevOptionPopupActive = false;
	/// <summary>
	/// Time of the last mouse-down, used to tell a click under 0.2 s from a drag.
	/// </summary>
	DateTime mouseDownedDatetime;
	/// <summary>
	/// Stays 0 until ResetPattern, and ReloadPattern does nothing while it is 0.
	/// </summary>
	int currentPatternID = 0;

	// Start is called before the first frame update
	void Start(){
		// Canvasにスクリプトを紐付けているオブジェクトを生成 ControlTarget Scriptを紐付け
		Transform controls = transform.Find("CanvasSortChanger").Find("Controls");
		GameObject controlTargetBase = controls.Find("ControlTargetBase").gameObject;
		controlTargets = new GameObject[HevData.INPUT_NUM];
		// The null array only fixes the count; Select replaces each slot with a clone parented
		// under Controls.
		controlTargets = controlTargets.Select(_=>GameObject.Instantiate(controlTargetBase,controls)).ToArray();
		controlTargetScripts = controlTargets.Select(controlTarget=>controlTarget.GetComponent<ControlTarget>()).ToArray();
		// Assumes INPUT_NUM is at least four, or these indexes throw.
		controlTargetScripts[0].ChangeShowName("①");
		controlTargetScripts[1].ChangeShowName("②");
		controlTargetScripts[2].ChangeShowName("③");
		controlTargetScripts[3].ChangeShowName("④");
		foreach(GameObject controlTarget in controlTargets){
			controlTarget.SetActive(true);
		}
	}

	// Update is called once per frame
	void Update(){
		transform.Find("CanvasSortChanger").Find("CanvasBackground").GetComponentInChildren<Image>().color = HevData.ToColor(int.Parse(DataStore.GetInstance().Data["o0Ba"]),new Color(0.5f,0.5f,0.5f));
		HevOptionPopup treeView = HevOptionPopup.GetInstance();
		HevConnect hevConnect = HevConnect.GetInstance();

		// 画面比率が変わった時にマウス位置がずれるのを防止
		Vector2 mousePosition = new Vector2();
		Vector2 canvasSize = GameObject.Find("Canvas").GetComponent<CanvasScaler>().referenceResolution;
		// Fits a 16:9 area into the window. At 1920x1200, 1920/16*9 = 1080 fits, leaving 120
		// pixels of blank, so mouse y is lowered by 60 and then scaled by canvas height / 1080.
		if(Screen.height >= Screen.width/16f*9f){
			Vector2 nowDisplaySize = new Vector2(Screen.width,Screen.width/16f*9f);
			float blankSize = Screen.height - Screen.width/16f*9f;
			mousePosition = new Vector2(
				canvasSize.x/nowDisplaySize.x*Input.mousePosition.x,
				canvasSize.y/nowDisplaySize.y*(Input.mousePosition.y-blankSize*0.5f)
			);
		}else{
			Vector2 nowDisplaySize = new Vector2(Screen.height/9f*16f,Screen.height);
			float blankSize = Screen.width - Screen.height/9f*16f;
			mousePosition = new Vector2(
				canvasSize.x/nowDisplaySize.x*(Input.mousePosition.x-blankSize*0.5f),
				canvasSize.y/nowDisplaySize.y*Input.mousePosition.y
			);
		}

		// マウス位置がオプションポップアップ内かの判定
		bool isInOpPop = treeView.IsMouseInCheck(mousePosition);

		// 配置されたControlTargetの重なりを決めるスクリプト
		PriorityControl priorityControl = transform.Find("CanvasSortChanger").Find("PriorityControl").GetComponent<PriorityControl>();

		// マウスに設定する画像
		Texture2D settingTexture = null;

		// ControlTargetの重なりを逆順で決定する
		for(int i=0; i<controlTargetScripts.Length; i++){
			// A lower priority value draws on top: priority 0 gets sorting order 99 and priority 3
			// gets 96.
			controlTargets[i].transform.Find("Canvas").GetComponent<Canvas>().sortingOrder = 99 - priorityControl.Priorities[i];
		}

		// PriorityControl内の操作
		if(priorityControl.IsInnerPriorityControl(mousePosition)){
			// リストビューを閉じる
			if(Input.GetMouseButtonDown(0)){
				if(treeView.GetActive() && !isInOpPop){
					treeView.SetActive(false);
				}

				if(!treeView.GetActive()){
					priorityControl.Hold(mousePosition);
				}
			}
			// 左クリック解除
			if(Input.GetMouseButtonUp(0)){
				// A target dragged onto this area is released here too.
				if(nowHoldIndex >= 0){
					controlTargetScripts[nowHoldIndex].HoldEnd();
				}
				nowHoldIndex = -1;
				nowHold = null;
				priorityControl.HoldRelease(mousePosition);
				if(hevConnect.IsConnect){
					// In this area the stacking state is sent once, on release, rather than every
					// frame.
					hevConnect.Send(priorityControl.HevMessage());
				}
			}

		}else{
			// ControlTargetの中に入っているか保持しておく
			ControlTarget.HoldProperty[] holds = controlTargetScripts.Select(script=>script.HoldCheck(mousePosition)).ToArray();
			// ControlTargetの重なり状態から上から順にControlTargetの重なりをソート
			int[] priorities = priorityControl.Priorities;
			// Inverts the priority list so that order[k] is the index of the target at position
			// k. This assumes Priorities is a permutation of 0..3; a missing value leaves 0 in
			// that slot.
			int[] order = new int[HevData.INPUT_NUM];
			for(int i=0;i<priorities.Length;i++){
				for(int j=0;j<priorities.Length;j++){
					if(i == priorities[j]){
						order[i] = j;
						break;
					}
				}
			}

			// Walks from the top window down; for example, priorities {2,0,3,1} give order
			// {1,3,0,2}, so window 1 is tested first.
			foreach(int i in order){
				ControlTarget.HoldProperty hold = holds[i];
				if(hold.resizeType != ControlTarget.ResizeType.none){
					settingTexture = (hold.resizeType == ControlTarget.ResizeType.rightBottom || hold.resizeType == ControlTarget.ResizeType.leftTop) ? cursorResizeTexture : cursorResizeRevTexture;
					// The first hit in stacking order wins, and a window's resize zone takes
					// precedence over its move zone.
					break;
				}else if(hold.isHold){
					settingTexture = cursorMoveTexture;
					break;
				}
			}

			// 左クリック
			if(Input.GetMouseButtonDown(0)){
				// リストビューを閉じる
				if(treeView.GetActive() && !isInOpPop){
					treeView.SetActive(false);
				}

				// Recorded even when no window is hit, so the click-length test below always has a
				// start time.
				mouseDownedDatetime = System.DateTime.Now;

				// 一番優先されているControlTargetを触る
				foreach(int i in order){
					ControlTarget.HoldProperty hold = holds[i];
					if(hold.isHold){
						// ControlTargetでの左クリック処理
						controlTargetScripts[i].HoldDo(mousePosition);
						// この後の操作で操作し続けたControlTargetの特定に使う
						nowHoldIndex = i;
						// この後の操作で操作し続けたControlTargetの特定に使う
						nowHold = hold;
						break;
					}
				}
			}
			// 左クリック解除
			if(Input.GetMouseButtonUp(0)){
				TimeSpan mouseDownedTimeSpan = System.DateTime.Now - mouseDownedDatetime;
				// Opens the popup only for a short click on a window while the popup is closed
				// both now and last frame, passing the pattern and the clicked window.
				if(!treeView.GetActive() && mouseDownedTimeSpan.TotalSeconds<0.2 && nowHold != null && !isLastHevOptionPopupActive){
					treeView.SetActive(true,currentPatternID,nowHoldIndex);
					treeView.PatternDelay = true;
					treeView.MoveClamped(new Vector2(mousePosition.x-1024/2,mousePosition.y-768/2));
				}

				if(nowHoldIndex >= 0){
					controlTargetScripts[nowHoldIndex].HoldEnd();
				}

				nowHoldIndex = -1;
				nowHold = null;
				priorityControl.HoldRelease(mousePosition);
			}

			// リストビューの表示時はControlTarget側の操作を行わない
			if(!treeView.GetActive()){
				// The grab kind stays the one captured at mouse-down, so a resize continues even
				// after the cursor leaves the corner.
				if(nowHold.HasValue){
					ControlTarget.HoldProperty hold = nowHold.GetValueOrDefault();
					ControlTarget controlTarget = controlTargetScripts[nowHoldIndex];

					if(hold.resizeType != ControlTarget.ResizeType.none){
						controlTarget.Resize(mousePosition, hold.resizeType);
						settingTexture = (hold.resizeType == ControlTarget.ResizeType.rightBottom || hold.resizeType == ControlTarget.ResizeType.leftTop) ? cursorResizeTexture : cursorResizeRevTexture;
					}else{
						// diffPosition keeps the grab offset; with an offset of (20,10) and the
						// mouse at (300,200), the window goes to (280,190).
						Vector2 notMovingPosition = mousePosition - hold.diffPosition;
						controlTarget.Move(notMovingPosition);
						settingTexture = cursorMoveTexture;
					}
				}
			}else{
				// リストビューの表示時はマウスアイコンを更新させない
				settingTexture = null;
			}

			// HevConnect
			if(hevConnect.IsConnect && nowHoldIndex >= 0){
				string[] message = controlTargetScripts[nowHoldIndex].HevMessage();
				if(message != null){
					hevConnect.SendLooping(message);
				}
			}
		}

		// マウスアイコンの設定
		Vector2 cursorOffset = Vector2.zero;
		// Hotspot offsets differ per cursor image; a null texture restores the system cursor.
		if(settingTexture == cursorResizeRevTexture){
			cursorOffset = new Vector2(32,0);
		}else if(settingTexture == cursorMoveTexture){
			cursorOffset = new Vector2(16,0);
		}
		Cursor.SetCursor(settingTexture, cursorOffset, CursorMode.Auto);

		// リストビューショー中は情報を保持しておく
		if(treeView.GetActive()){
			// While the popup is open, windows and stacking are reloaded from the store every
			// frame so popup edits show at once.
			for(int i=0;i<controlTargetScripts.Length;i++){
				controlTargetScripts[i].ResetFromDataStore(currentPatternID,i);
			}
			priorityControl.ResetFromDataStore(currentPatternID,controlTargetScripts.Select(script=>script.BackgroundColor).ToArray());
		}

		// リストビューショー間はControlTargetのデータを保持しない
		for(int i=0;i<controlTargetScripts.Length;i++){
			// Windows write their data back only while the popup is closed.
			controlTargetScripts[i].FlagDataFlush = !treeView.GetActive();
		}

		// 最後保存したときとの状態の差分を送る
		if(priorityControl.ResetLastSavedFlag){
			// HevMessage reads the data, which holds the edits until the windows' next Update.
			DataStore.GetInstance().EditCancel(currentPatternID);
			// Each window moves back to its saved state and, when connected, resends its message;
			// clearing the flag afterwards makes this run once.
			for(int i=0;i<controlTargetScripts.Length;i++){
				controlTargetScripts[i].MoveLastSaved(false);
				if(hevConnect.IsConnect){
					string[] message = controlTargetScripts[i].HevMessage();
					if(message != null){
						hevConnect.Send(message);
					}
				}
			}
			priorityControl.ResetLastSavedFlag = false;
		}

		// Must be the last step so the next frame sees this frame's popup state.
		isLastHevOptionPopupActive = treeView.GetActive();
	}

	/// <summary>
	/// -1 means no window is held; every use checks it before indexing.
	/// </summary>
	int nowHoldIndex = -1;
	// そのときのControlTargetから対象を決定して返す
	char GetHoldingChar(){
		// Index 0 gives 'A' and 1 gives 'B', while -1 gives '@'.
		return Convert.ToChar( Convert.ToInt32('A') + nowHoldIndex );
	}

	/// <summary>
	/// Loads every window for the pattern, then gives PriorityControl their background colours so
	/// both show the same pattern.
	/// </summary>
	public void ResetPattern(int patternID){
		currentPatternID = patternID;

		for(int i=0;i<controlTargetScripts.Length;i++){
			controlTargetScripts[i].ResetFromDataStore(patternID,i);
		}
		transform.Find("CanvasSortChanger").Find("PriorityControl").GetComponent<PriorityControl>()
			.ResetFromDataStore(patternID,controlTargetScripts.Select(script=>script.BackgroundColor).ToArray());
	}

	/// <summary>
	/// Puts the shown pattern back to its stored values and reloads the windows from them.
	/// Nothing is shown before the first ResetPattern.
	/// </summary>
	public void ReloadPattern(){
		if(currentPatternID > 0){
			DataStore.GetInstance().EditCancel(currentPatternID);
			ResetPattern(currentPatternID);
		}
	}
}
