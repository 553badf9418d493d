/*
 * Drives the HevOptionPopup singleton by hand. It shows the popup at the local position of a named
 * child button, or activates it by one of three Inspector-set IDs, or hides it.
 */
using UnityEngine;

//-----OLD-----
public class TestTreeView:MonoBehaviour{
	public string testFocusID;
	public string testFocusID2;
	public string testFocusID3;

	public void TestButtonMoveClamped(){
		HevOptionPopup treeView = HevOptionPopup.GetInstance();
		treeView.SetActive(true);
		treeView.MoveClamped(transform.Find("TestButtonMoveClamped").GetComponent<Transform>().localPosition);
	}

	public void TestButtonMoveClamped2(){
		HevOptionPopup treeView = HevOptionPopup.GetInstance();
		treeView.SetActive(true);
		treeView.MoveClamped(transform.Find("TestButtonMoveClamped2").GetComponent<Transform>().localPosition);
	}

	public void TestButtonActiveByID(){
		HevOptionPopup treeView = HevOptionPopup.GetInstance();
		treeView.ActiveByID(testFocusID);
		// Only this first ID test also turns PatternDelay on.
		treeView.PatternDelay = true;
	}

	public void TestButtonActiveByID2(){
		HevOptionPopup.GetInstance().ActiveByID(testFocusID2);
	}

	public void TestButtonActiveByID3(){
		HevOptionPopup.GetInstance().ActiveByID(testFocusID3);
	}

	public void TestButtonTreeviewClose(){
		HevOptionPopup.GetInstance().SetActive(false);
	}
}
