/*
 * Connects a test panel to HevConnect and MyDatabase. Each frame Update copies HevConnect's sent,
 * received and formatted logs into three child Text objects. Each button handler forwards one
 * fixed command, or the text of a child InputField, to HevConnect, or writes MyDatabase's direct
 * memory to a file. Children are found by name on every call, so a renamed scene object makes the
 * lookup return null and the call throw.
 */
using UnityEngine;
using System.IO.Ports;
using UnityEngine.UI;
using System.Linq;

//-----OLD-----
public class TestSocket:MonoBehaviour{
	/// <summary>
	/// Rebuilds all three texts from the full logs every frame, so the work grows with log length.
	/// </summary>
	public void Update(){
		// Sent
		transform.Find("TextSendLog").GetComponent<Text>().text = string.Join("\n",HevConnect.GetInstance().sendLog);

		// Received
		transform.Find("TextReceiveLog").GetComponent<Text>().text = string.Join("\n",HevConnect.GetInstance().receiveLog);

		// Formatted
		transform.Find("TextFormattedLog").GetComponent<Text>().text = string.Join("\n",HevConnect.GetInstance().formattedLog);
	}

	public void OnButtonSend(){
		HevConnect.GetInstance().Send(transform.Find("InputField").GetComponent<InputField>().text);
	}

	public void OnButtonChangePattern1(){
		HevConnect.GetInstance().ChangePattern(1);
	}

	public void OnButtonChangePattern2(){
		HevConnect.GetInstance().ChangePattern(2);
	}

	public void OnButtonChangeSwitch(){
		HevConnect.GetInstance().ChangeSwitch(0);
	}

	public void OnButtonChangeSwitch2(){
		HevConnect.GetInstance().ChangeSwitch(1);
	}

	public void OnButtonChangeTestOutputEnd(){
		HevConnect.GetInstance().SendTestPattern(0);
	}

	public void OnButtonChangeTestOutput1(){
		HevConnect.GetInstance().SendTestPattern(1);
	}

	public void OnButtonChangeTestOutput2(){
		HevConnect.GetInstance().SendTestPattern(2);
	}

	public void OnButtonOutputDirectMemory(){
		MyDatabase.GetInstance().OutputDirectMemory(@"C:\Users\calnodex\Desktop\HEV_資料\tmp.txt");
	}

	public void OnButtonNowPattern(){
		// The callback receives the pattern ID later, from HevConnect, and only logs it.
		HevConnect.GetInstance().RequestLastPattern((int patternID)=>{
			Debug.Log("最後のpattern>"+patternID);
			return;
		});
	}

	public void OnButtonNowInput(){
		HevConnect.GetInstance().RequestLastInput((int inputID)=>{
			Debug.Log("最後のinput>"+inputID);
			return;
		});
	}

	public void OnButtonSendTitle(){
		// The same field is read twice; sending happens only when InputTitleFrame accepts the
		// text, with the fixed first argument 3.
		if(InputTitleFrame.IsTitleStringOK(transform.Find("InputFieldTitle").GetComponent<InputField>().text)){
			HevConnect.GetInstance().SendTitleString(3,transform.Find("InputFieldTitle").GetComponent<InputField>().text);
		}else{
			Debug.Log("タイトル文字列が不正");
		}
	}

	public void OnButtonResetPattern(){
		// The loop counts from 0 but the call adds 1, so IDs 1 through LAYOUT_NUM are reset; with
		// LAYOUT_NUM of 3 that is 1, 2 and 3.
		for(int i=0;i<HevData.LAYOUT_NUM;i++){
			HevConnect.GetInstance().ResetPattern(i+1);
		}
	}

	public void OnButtonCopy2to1(){
		HevConnect.GetInstance().CopyPattern(2,1);
	}

	public void OnTestGetSerialPortName(){
	}
}
