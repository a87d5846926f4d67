/*
 * Shows a given name in the Text component of enemyName.
 */
using UnityEngine;
using UnityEngine.UI;

public class SearchManager: MonoBehaviour {
    public GameObject enemyName;

    public void showEnemy(string name) {
        enemyName.GetComponent<Text>().text = name;
    }
}
