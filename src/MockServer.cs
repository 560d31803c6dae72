/*
 * Stands in for a server: a lazily created singleton GameObject named "MOCK SERVER" receives
 * message calls; selling removes the unit through UnitManager, while adding a unit starts a
 * coroutine that ends after one frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MockServer : MonoBehaviour {

	private static MockServer instance = null;

	private MockServer() {
	}

	public static MockServer Instance {
		get
		{
			if (instance == null)
			{
				GameObject GOinstance = new GameObject();
				GOinstance.name = "MOCK SERVER";
				instance = GOinstance.AddComponent<MockServer>();
			}
			return instance;
		}
	}
	
	public void SendMSG_addUnit(int classID, string name, float delay = 0){
		StartCoroutine(Response_addUnit(delay, classID));
	}

	IEnumerator Response_addUnit(float delay, int classID){
		yield return null;
	}

	public void SendMSG_sellUnit(int uID){
		UnitManager.removeUnit(uID, "mockServer");
	}
}
