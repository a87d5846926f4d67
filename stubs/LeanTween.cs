// Stand-in for the LeanTween library: only moveLocalX, a linear move over the device's game time.
using System.Collections;
using UnityEngine;

public class LeanTween : MonoBehaviour {
    /// <summary>Moves the object's local x linearly to x over time seconds.</summary>
    public static void moveLocalX(GameObject obj, float x, float time) {
        new GameObject("~LeanTween").AddComponent<LeanTween>().StartCoroutine(move(obj.GetComponent<RectTransform>(), x, time));
    }

    static IEnumerator move(RectTransform target, float x, float time) {
        float from = target.localPosition.x;
        float passed = 0;
        while (passed < time) {
            yield return null;
            passed += Time.deltaTime;
            target.localPosition = new Vector3(Mathf.Lerp(from, x, passed / time), target.localPosition.y, target.localPosition.z);
        }
    }
}
