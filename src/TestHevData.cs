/*
 * Gives the Unity console one-call checks over the DataStore, HevConnect and MyDatabase
 * singletons, each method running one operation and logging what it returns. Methods that use the
 * dataStore field need Start to have run first, while the others fetch their singleton when
 * called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Linq;
using System.Windows.Forms;

public class TestHevData:MonoBehaviour{
	/// <summary>
	/// Key into DataStore.Data for DoEdit and ShowEdit; EditCancel reads its second character as a
	/// single-digit ID, so a key such as "p3x" cancels edits for 3.
	/// </summary>
	public string editKey;
	private DataStore dataStore;

	// Start is called before the first frame update
	void Start(){
		this.dataStore = DataStore.GetInstance();
	}

	public void DoTest(){
		Debug.Log("管理しないといけないID:"+string.Join(",",this.dataStore.Data.Keys));
	}

	public void DoTestDataStack(){
		// Asks about IDs 1 through 9 in order, so the logged list holds nine flags with the first
		// for ID 1.
		bool[] ret = Enumerable.Range(1,9).Select(n=>dataStore.IsEditing(n)).ToArray();
		Debug.Log("変更があったかのチェック:"+string.Join(",",ret));
	}

	public void DoSavePattern(){
		int patternID = 2;
		HevConnect.GetInstance().SavePattern(patternID);
		Debug.Log("パターンの保存"+patternID);
	}

	public void DatabaseLogDelete(){
		MyDatabase.GetInstance().LogDelete();
	}

	public void DatabaseLogInsert(){
		MyDatabase.GetInstance().LogReceive("Test log");
	}

	public void DatabaseLogDump(string path){
		MyDatabase.GetInstance().OutputLog(path);
	}

	public void DoEdit(){
		dataStore.Data[editKey]="1234";
	}

	public void ShowEdit(){
		Debug.Log(dataStore.Data[editKey]);
	}

	public void EditCancel(){
		// Throws if editKey has fewer than two characters or its second character is not a digit.
		dataStore.EditCancel(int.Parse(editKey[1].ToString()));
	}

	public void WriteDirectMemory(){
		MyDatabase.GetInstance().OutputDirectMemory("tmp.txt");
	}

	public void SendDirectMemory(){
		HevConnect.GetInstance().SendDirectMemory("tmp.txt");
	}

	public void StartInfomation(){
		StartInformation startInformation = DataStore.GetInstance().startInformation;
		Debug.Log(startInformation.inputID+":"+startInformation.patternID);
	}

	public void PatternPreview(){
		// Keeps only keys whose first two characters are 'p' and '1', and expects every key to
		// have at least two characters.
		IEnumerable<KeyValuePair<string,string>> patternDatas = DataStore.GetInstance().Data.Where(keyValue=>keyValue.Key[0]=='p' && keyValue.Key[1]=='1');

		foreach(KeyValuePair<string,string> keyValue in patternDatas){
			Debug.Log(keyValue.Key+":"+MyDatabase.GetInstance().GetShowValue(keyValue.Key,keyValue.Value));
		}
	}

	public void TestLog(){
		List<string> log = MyDatabase.GetInstance().GetLogFormatted(10);
		// Indexes ten entries, so a formatted log shorter than ten throws
		// ArgumentOutOfRangeException.
		for(int i=0;i<10;i++){
			Debug.Log(log[i]);
		}
	}
}
