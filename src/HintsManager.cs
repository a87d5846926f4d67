/*
 * Backs a hints screen whose only action returns to the Menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using SimpleJSON;
using UnityEngine.SceneManagement;

public class HintsManager: MonoBehaviour {
	void Start() {
		
	}
	
	void Update() {
		
	}

	public void backToMenu() {
		SceneManager.LoadScene("Menu");
	}
}
