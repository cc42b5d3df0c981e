using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainSceneLoader : MonoBehaviour {
    public float loadAfter;
    // Start is called before the first frame update
    IEnumerator Start() {
        yield return new WaitForSeconds(loadAfter);
        SceneManager.LoadSceneAsync("Main");
    }
}
